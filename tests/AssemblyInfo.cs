using System;
using System.IO;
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
    }
}
