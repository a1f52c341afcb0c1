using com.pelvania.blackboard;
using com.pelvania.projects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// J26: the layout helpers size their objects from the rects around them.
    /// </summary>
    public class LayoutFittingTests
    {
        public LayoutFittingTests()
        {
            Host.Reset();
        }

        private static GameObject Sized(string _name, float _width, float _height, GameObject _parent = null)
        {
            GameObject go = UiScene.Make(_name, _parent);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(_width, _height);
            return go;
        }

        // A raw image stretched over a 300x400 frame, with a fitter.
        private static RawImage FittedImage(Texture2D _texture)
        {
            GameObject image = UiScene.Make("Image", Sized("Frame", 300, 400));
            RectTransform rect = image.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            RawImage raw = image.AddComponent<RawImage>();
            raw.texture = _texture;
            image.AddComponent<RawImageFitter>();
            Host.RunFrames(2);
            return raw;
        }

        private static Vector2 Size(Component _component)
        {
            Rect rect = _component.GetComponent<RectTransform>().rect;
            return new Vector2(rect.width, rect.height);
        }

        [Fact]
        public void RawImageFitterFitsEachNewTextureInsideTheParent()
        {
            RawImage raw = FittedImage(new Texture2D(200, 100));
            Assert.Equal(new Vector2(300, 150), Size(raw));

            // A new picture is fitted again, as the project screen does.
            raw.texture = new Texture2D(100, 200);
            raw.GetComponent<RawImageFitter>().FitImage(true);
            Assert.Equal(new Vector2(200, 400), Size(raw));
        }

        [Fact]
        public void RawImageFitterWithoutTextureIsEmptyThenFitsALateTextureTurnedBounds()
        {
            RawImage raw = FittedImage(null);
            RawImageFitter fitter = raw.GetComponent<RawImageFitter>();
            fitter.FitImage(true);
            Assert.Equal(Vector2.zero, Size(raw));

            raw.texture = new Texture2D(200, 100);
            raw.transform.localRotation = Quaternion.Euler(0, 0, 90);
            Host.RunFrame();
            Assert.Equal(new Vector2(400, 200), Size(raw));
        }

        [Fact]
        public void HLayoutElementResizeTakesItsShareLessSpacingAndPadding()
        {
            GameObject row = Sized("Row", 400, 50);
            HorizontalLayoutGroup group = row.AddComponent<HorizontalLayoutGroup>();
            group.spacing = 12;
            group.padding.left = 10;
            group.padding.right = 20;
            HLayoutElementResize only = UiScene.Make("Only", row).AddComponent<HLayoutElementResize>();
            HLayoutElementResize shared = UiScene.Make("Shared", row).AddComponent<HLayoutElementResize>();
            UiScene.Make("Third", row);
            foreach (HLayoutElementResize element in new[] { only, shared })
            {
                element.xMin = 0.25f;
                element.xMax = 0.75f;
                element.removeSpacing = true;
                element.removeLeft = true;
            }
            shared.onlyChild = false;
            shared.removeRight = true;

            Host.RunFrames(2);
            Assert.Equal(new Vector2(178, 0), only.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(new Vector2(187, 0), shared.GetComponent<RectTransform>().sizeDelta);
        }

        [Fact]
        public void ButtonsResizerCentresSquaresInAWideColumnAndSpreadsANarrowOne()
        {
            VerticalLayoutGroup[] groups = new VerticalLayoutGroup[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject column = Sized("Column" + i, i < 2 ? 100 : 50, 600);
                groups[i] = column.AddComponent<VerticalLayoutGroup>();
                UiScene.Make("Button", column);
            }
            ButtonsResizer wide = UiScene.Make("Wide").AddComponent<ButtonsResizer>();
            wide.vlg1 = groups[0];
            wide.vlg2 = groups[1];
            ButtonsResizer narrow = UiScene.Make("Narrow").AddComponent<ButtonsResizer>();
            narrow.vlg1 = groups[2];
            narrow.vlg2 = groups[3];

            Host.RunFrames(2);
            Assert.Equal((7, 7, 0f), (groups[1].padding.left, groups[1].padding.right, groups[1].spacing));
            Assert.Equal(new Vector2(87.5f, 87.5f), groups[1].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta);
            Assert.Equal((0, 60f), (groups[3].padding.left, groups[3].spacing));
            Assert.Equal(new Vector2(50, 50), groups[3].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta);
        }

        [Fact]
        public void SearchPanelHandlerLowersAndRaisesTheScrollViewTopByTheBarHeight()
        {
            SearchPanelHandler search = Sized("SearchBar", 500, 80).AddComponent<SearchPanelHandler>();
            GameObject scroll = UiScene.Make("Scroll", Sized("Panel", 500, 600));
            RectTransform rect = scroll.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            search.scrollView = scroll;
            Host.RunFrames(2);

            search.OpenCloseSearchPanel();
            Assert.Equal(-80f, rect.offsetMax.y);
            Assert.Equal(520f, rect.rect.height);

            search.OpenCloseSearchPanel();
            Assert.Equal(600f, rect.rect.height);
        }

        [Fact]
        public void TemplatesLayoutSizesEveryTemplateFromTheFirstAtA1To1Point1Ratio()
        {
            GameObject grid = UiScene.Make("Templates");
            RectTransform first = Sized("First", 300, 200, grid).GetComponent<RectTransform>();
            RectTransform second = Sized("Second", 50, 50, grid).GetComponent<RectTransform>();
            TemplatesLayout layout = grid.AddComponent<TemplatesLayout>();
            Host.RunFrame();
            Assert.Equal(220f, second.sizeDelta.x, 3);
            Assert.Equal(200f, second.sizeDelta.y, 3);

            first.sizeDelta = new Vector2(200, 300);
            layout.AdjustLayout();
            Assert.Equal(200f, second.sizeDelta.x, 3);
            Assert.Equal(181.818f, second.sizeDelta.y, 3);
        }
    }
}
