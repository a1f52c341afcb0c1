using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

// The stand-in engine is one global scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSettings
{
    // Each test run gets a fresh persistent data folder before any engine path is read.
    [ModuleInitializer]
    internal static void Init()
    {
        string path = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
        // The app's server setting points at a free loopback port, where tests start the stand-in server.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Environment.SetEnvironmentVariable("APP_SERVER_URL", "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
        probe.Stop();
    }
}
