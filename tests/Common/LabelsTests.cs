using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// J28: FontAssigner and VersionUpdater fill the labels at start.
    /// </summary>
    public class LabelsTests
    {
        private readonly GameObject canvas;
        private readonly TMP_FontAsset font;

        public LabelsTests()
        {
            Host.Reset();
            canvas = UiScene.Make("Canvas");
            font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            canvas.AddComponent<FontAssigner>().font = font;
        }

        [Fact]
        public void VersionLabelShowsTheAppVersionInTheAssignedFont()
        {
            GameObject version = UiScene.Make("Version", canvas);
            TextMeshProUGUI label = version.AddComponent<TextMeshProUGUI>();
            version.AddComponent<VersionUpdater>();

            Host.RunFrame();
            Assert.Equal("v" + Application.version, label.text);
            Assert.Same(font, label.font);
        }

        [Fact]
        public void FontAssignerSkipsTheAclassLabelAndInactiveLabels()
        {
            TextMeshProUGUI brand = UiScene.Make("aclass", canvas).AddComponent<TextMeshProUGUI>();
            TextMeshProUGUI hidden = UiScene.Make("Hidden", canvas, false).AddComponent<TextMeshProUGUI>();

            Host.RunFrame();
            Assert.Null(brand.font);
            Assert.Null(hidden.font);
        }
    }
}
