// Stand-in for the app's web server (the vendor's licence service and download host); not the real server.
// Every licence request is refused in the app's reply form "error;<reason>", so the licence gate stays shut.
// Any other GET (version file, banners.json and images, demo model list, thumbnails, zips) is served as-is
// from the content folder, 404 when missing. It listens on 127.0.0.1 only.
// Content layout, as Utils names it: version.txt, banners/banners.json, banners/1.png..4.png,
// demo3D/demo3D.json, demo3D/<name>.png and demo3D/<name>.zip.
// Usage: dotnet stubs/Server/bin/Debug/net10.0/Server.dll <port> <content folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Server
{
    public static class Program
    {
        // Licence endpoints, relative to Utils.server as Utils names them, and the refusal each one gets;
        // each reason reaches the app's refusal branch for that request (CodeValidator, HMainHandler).
        static readonly Dictionary<string, string> Refusals = new Dictionary<string, string>
        {
            { "validate_code", "error;no result" },
            { "validate_invitation", "error;no result" },
            { "register", "error;no result" },
            { "recover_code", "error;no email" },
            { "release_code", "error;no result" },
        };

        public static int Main(string[] _args)
        {
            if (_args.Length != 2 || !int.TryParse(_args[0], out int port) || !Directory.Exists(_args[1]))
            {
                Console.Error.WriteLine("usage: Server <port> <content folder>");
                return 2;
            }
            string root = Path.GetFullPath(_args[1]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/, serving " + root);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, root);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        static void Answer(HttpListenerContext _context, string _root)
        {
            string path = Uri.UnescapeDataString(_context.Request.Url.AbsolutePath).TrimStart('/');
            string file = Path.GetFullPath(Path.Combine(_root, path));
            byte[] body;

            if (Refusals.TryGetValue(path, out string refusal))
            {
                body = Encoding.UTF8.GetBytes(refusal);
            }
            else if (_context.Request.HttpMethod == "GET" && file.StartsWith(_root) && File.Exists(file))
            {
                body = File.ReadAllBytes(file);
            }
            else
            {
                _context.Response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("Not Found");
            }

            Console.WriteLine(_context.Request.HttpMethod + " /" + path + " -> " + _context.Response.StatusCode);
            _context.Response.ContentLength64 = body.Length;
            _context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
