/*
 * Starts a separate dotnet process running the server build, which serves files from a unique
 * temporary folder, and stops it on Dispose. The constructor blocks until the process prints its
 * first output line and throws if that line doesn't begin with "Listening". While it runs, tests
 * place files under Content with Write. Dispose kills the process if it is still running and
 * deletes the folder, so an instance belongs in a using block.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Home
{
    // Runs the built stand-in web server (stubs/Server) on APP_SERVER_URL's port over a fresh content folder.
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the folders of separate instances apart.
        /// </summary>
        public string Content { get; } = Path.Combine(Path.GetTempPath(), "app-server-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public StandInServer()
        {
            Directory.CreateDirectory(Content);
            // tests/bin/<config>/<tfm>/ → stubs/Server/bin/<config>/<tfm>/Server.dll
            string tests = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../.."));
            // The tests' path below their project folder is reused under stubs/Server, so both
            // builds must share configuration and target framework.
            string dll = Path.Combine(tests, "../stubs/Server", Path.GetRelativePath(tests, AppContext.BaseDirectory), "Server.dll");
            // Only the port of APP_SERVER_URL is used; if the variable is unset, new Uri throws on
            // null.
            int port = new Uri(Environment.GetEnvironmentVariable("APP_SERVER_URL")).Port;
            // DOTNET_HOST_PATH, when set, names the dotnet executable; otherwise "dotnet" is
            // resolved from PATH.
            ProcessStartInfo info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // The server receives its dll, then the port, then the content folder, in that order.
            info.ArgumentList.Add(dll);
            info.ArgumentList.Add(port.ToString());
            info.ArgumentList.Add(Content);
            process = Process.Start(info);
            // The first line is printed once the server listens.
            string first = process.StandardOutput.ReadLine();
            // ReadLine returns null if the process exits before printing anything.
            if (first == null || !first.StartsWith("Listening"))
            {
                Dispose();
                throw new InvalidOperationException("stand-in server did not start: " + dll);
            }
            // Later output is drained in the background, so a full output pipe can't stall the
            // server.
            _ = process.StandardOutput.ReadToEndAsync();
        }

        public void Write(string _relativePath, string _text)
        {
            Write(_relativePath, System.Text.Encoding.UTF8.GetBytes(_text));
        }

        public void Write(string _relativePath, byte[] _data)
        {
            string path = Path.Combine(Content, _relativePath);
            // Folders such as banners/ are created as needed before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, _data);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                // Waiting after Kill makes sure the process has ended before its content folder is
                // deleted.
                process.Kill();
                process.WaitForExit();
            }
            Directory.Delete(Content, true);
        }
    }
}
