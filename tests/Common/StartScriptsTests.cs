/*
 * Checks scripts that act in their first frame: a label showing the app version, a font assigner
 * that skips some labels, and scripts whose only effect here is what they log. Each fact builds
 * its objects and runs one frame before asserting.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Common.UiScene;

namespace Tests.Common
{
    // Scripts that act at start: the labels, AssetBundleManager and the WebGL tests.
    public class StartScriptsTests
    {
        public StartScriptsTests()
        {
            Host.Reset();
        }

        [Fact]
        public void VersionLabelShowsTheAppVersionInTheAssignedFont_FontAssignerSkipsTheAclassLabelAndInactiveLabels()
        {
            GameObject canvas = Make("Canvas");
            TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            canvas.AddComponent<FontAssigner>().font = font;
            GameObject version = Make("Version", canvas);
            TextMeshProUGUI label = version.AddComponent<TextMeshProUGUI>();
            version.AddComponent<VersionUpdater>();
            TextMeshProUGUI brand = Make("aclass", canvas).AddComponent<TextMeshProUGUI>();
            TextMeshProUGUI hidden = Make("Hidden", canvas, false).AddComponent<TextMeshProUGUI>();

            // One frame runs the start work of both label scripts; the version text is v followed
            // by Application.version.
            Host.RunFrame();
            Assert.Equal(("v" + Application.version, font), (label.text, label.font));
            Assert.Null(brand.font);
            Assert.Null(hidden.font);
        }

        [Fact]
        public void AssetBundleManagerWithoutBundleLogsFailureAndSpawnsNothing_WebGLScriptsLogTheirMessage()
        {
            GameObject go = new GameObject("Tests");
            go.AddComponent<AssetBundleManager>();
            go.AddComponent<testWebGL>();
            go.AddComponent<testWebGLtvOS>();

            Host.RunFrame();
            // A spawned MyObject would carry Unity's (Clone) suffix, so finding none shows nothing
            // was instantiated.
            Assert.Null(GameObject.Find("MyObject(Clone)"));
            // Assert.Equal compares the log lines in order and count, so any extra line also fails
            // the test.
            Assert.Equal(new[] { "Failed to load AssetBundle!", "Only for WebGL", "Only for WebGL ot tvOS" }, Host.Logs);
        }
    }
}
