using UnityEngine;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// J29: AssetBundleManager finds no bundle and says so; the WebGL test scripts log at start.
    /// </summary>
    public class AssetBundleTests
    {
        public AssetBundleTests()
        {
            Host.Reset();
        }

        [Fact]
        public void ManagerWithoutBundleLogsFailureAndSpawnsNothing()
        {
            GameObject manager = new GameObject("AssetBundleManager");
            manager.AddComponent<AssetBundleManager>();

            Host.RunFrame();

            Assert.Contains("Failed to load AssetBundle!", Host.Logs);
            Assert.Null(GameObject.Find("MyObject(Clone)"));
        }

        [Fact]
        public void WebGLScriptsLogTheirMessageAtStart()
        {
            GameObject go = new GameObject("Tests");
            go.AddComponent<testWebGL>();
            go.AddComponent<testWebGLtvOS>();
            Assert.Empty(Host.Logs);

            Host.RunFrame();

            Assert.Equal(new[] { "Only for WebGL", "Only for WebGL ot tvOS" }, Host.Logs);
        }
    }
}
