/*
 * Checks components that size a RectTransform from the rects around it: an image fitted to its
 * texture's shape, a layout element resized from its row, paired button columns, a scroll view
 * shortened for a search bar, and a template grid. Sized and Stretched build the surrounding
 * rects. The host runs frames so the components' start work happens. The asserts then compare the
 * results with hand-worked sizes.
 */
using com.pelvania.blackboard;
using com.pelvania.projects;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Common.UiScene;

namespace Tests.Common
{
    // The layout helpers size their objects from the rects around them.
    public class LayoutFittingTests
    {
        public LayoutFittingTests()
        {
            Host.Reset();
        }

        private static GameObject Sized(string _name, float _width, float _height, GameObject _parent = null)
        {
            GameObject go = Make(_name, _parent);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(_width, _height);
            return go;
        }

        // A child stretched over its parent.
        private static RectTransform Stretched(string _name, GameObject _parent)
        {
            // Anchors at 0 and 1 with a zero sizeDelta make the rect exactly the parent's size.
            RectTransform rect = Make(_name, _parent).GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        [Fact]
        public void RawImageFitterIsEmptyWithoutTexture_ThenFitsEachNewTextureInsideTheParentOrItsTurnedBounds()
        {
            RectTransform rect = Stretched("Image", Sized("Frame", 300, 400));
            RawImage raw = rect.gameObject.AddComponent<RawImage>();
            RawImageFitter fitter = rect.gameObject.AddComponent<RawImageFitter>();
            // Though stretched over the 300x400 frame, the rect is shrunk to zero size while the
            // RawImage has no texture.
            Host.RunFrames(2);
            fitter.FitImage(true);
            Assert.Equal(Vector2.zero, rect.rect.size);

            // A late texture is fitted on the next frame; 2:1 in 300x400 is bound by the width.
            raw.texture = new Texture2D(200, 100);
            Host.RunFrame();
            Assert.Equal(new Vector2(300, 150), rect.rect.size);

            // Turned 90 degrees, the bounds swap.
            raw.texture = new Texture2D(100, 200);
            rect.localRotation = Quaternion.Euler(0, 0, 90);
            fitter.FitImage(true);
            // With the bounds swapped to 400x300, the 1:2 texture is bound by the 300 height,
            // giving 150x300.
            Assert.Equal(new Vector2(150, 300), rect.rect.size);
        }

        [Fact]
        public void ResizersAndTemplatesLayoutSizeFromTheRectsAroundThemAfterStart()
        {
            // HLayoutElementResize takes a share of spacing and padding when not the only child.
            GameObject row = Sized("Row", 400, 50);
            HorizontalLayoutGroup group = row.AddComponent<HorizontalLayoutGroup>();
            group.spacing = 12;
            group.padding.left = 10;
            group.padding.right = 20;
            HLayoutElementResize only = Make("Only", row).AddComponent<HLayoutElementResize>();
            HLayoutElementResize shared = Make("Shared", row).AddComponent<HLayoutElementResize>();
            Make("Third", row);
            foreach (HLayoutElementResize element in new[] { only, shared })
            {
                element.xMin = 0.25f;
                element.xMax = 0.75f;
                element.removeSpacing = true;
                element.removeLeft = true;
            }
            // The span from 0.25 to 0.75 of the 400 row is 200. only loses the full 12 spacing and
            // 10 left padding: 200 − 22 = 178. shared is not the only child and also drops the
            // right padding, so it loses (12 + 10 + 20) / 3 children = 14, giving 186.
            shared.onlyChild = false;
            shared.removeRight = true;

            VerticalLayoutGroup[] groups = new VerticalLayoutGroup[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject column = Sized("Column" + i, i < 2 ? 100 : 50, 600);
                groups[i] = column.AddComponent<VerticalLayoutGroup>();
                Make("Button", column);
                // Every second column closes a pair with one ButtonsResizer: columns 0 and 1 are
                // 100 wide, columns 2 and 3 are 50 wide, and all are 600 tall.
                if (i % 2 == 1)
                {
                    ButtonsResizer resizer = Make("Resizer").AddComponent<ButtonsResizer>();
                    resizer.vlg1 = groups[i - 1];
                    resizer.vlg2 = groups[i];
                }
            }

            SearchPanelHandler search = Sized("SearchBar", 500, 80).AddComponent<SearchPanelHandler>();
            RectTransform scroll = Stretched("Scroll", Sized("Panel", 500, 600));
            search.scrollView = scroll.gameObject;

            GameObject grid = Make("Templates");
            RectTransform first = Sized("First", 300, 200, grid).GetComponent<RectTransform>();
            RectTransform second = Make("Second", grid).GetComponent<RectTransform>();
            TemplatesLayout layout = grid.AddComponent<TemplatesLayout>();

            // The helpers size things only after start, so two frames run before any of these
            // sizes is checked.
            Host.RunFrames(2);
            Assert.Equal(new Vector2(178, 0), only.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal(new Vector2(186, 0), shared.GetComponent<RectTransform>().sizeDelta);
            Assert.Equal((7, 7, 0f), (groups[1].padding.left, groups[1].padding.right, groups[1].spacing));
            Assert.Equal(new Vector2(87.5f, 87.5f), groups[1].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta);
            Assert.Equal((0, 60f), (groups[3].padding.left, groups[3].spacing));
            Assert.Equal(new Vector2(50, 50), groups[3].transform.GetChild(0).GetComponent<RectTransform>().sizeDelta);

            // Opening the panel lowers the scroll view's top by the search bar's 80 height, giving
            // 600 − 80 = 520; closing it gives the full 600 back.
            search.OpenCloseSearchPanel();
            Assert.Equal(-80f, scroll.offsetMax.y);
            Assert.Equal(520f, scroll.rect.height);
            search.OpenCloseSearchPanel();
            Assert.Equal(600f, scroll.rect.height);

            // second keeps an 11:10 shape fitted inside first. In 300x200 it is bound by the
            // height, giving 220x200. After the change to 200x300 it is bound by the width, giving
            // 200 × 10/11 ≈ 181.818.
            Assert.Equal(220f, second.sizeDelta.x, 3);
            Assert.Equal(200f, second.sizeDelta.y, 3);
            first.sizeDelta = new Vector2(200, 300);
            layout.AdjustLayout();
            Assert.Equal(200f, second.sizeDelta.x, 3);
            Assert.Equal(181.818f, second.sizeDelta.y, 3);
        }
    }
}
