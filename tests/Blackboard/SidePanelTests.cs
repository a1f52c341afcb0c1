/*
 * Checks the side panel where media types are chosen: the selection buttons shown for each project
 * type, paging between them, and the thumbnail grid filled from the archive for the chosen type.
 * Open seeds an archive of two images and two audio items and builds eight selection buttons
 * registered with a ButtonsHandler. It also builds a SelectionHandler with its panel, a scroll
 * view and an inactive thumbnail template, then runs three frames. Tests read the result through
 * Shown, Alpha and Thumbnails, the grid entries after the eleven fixed children.
 */
using System.Collections.Generic;
using System.Linq;
using com.pelvania.blackboard;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using TMPro;
using Tests.Projects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Blackboard
{
    public class SidePanelTests
    {
        private ButtonsHandler buttons;
        private readonly List<Button> selections = new List<Button>();
        private SelectionHandler selection;
        private SelectionPanelHandler panel;

        private void Open(int _type)
        {
            Host.Reset();
            Build.Add<EventSystem>("EventSystem", null);
            Board.MainCamera().gameObject.AddComponent<cakeslice.OutlineEffect>();
            // Image a has a full 40 by 20 picture; b has only a 10 by 30 thumbnail, named in its
            // archive entry.
            string images = Utils.local_server_archive + "images/";
            Build.Picture(images + "a.png", 40, 20);
            Build.Picture(images + "thumbnails/b.png", 10, 30);
            Data.Archive = new Archive { items = new[] { new ArchiveContent(1, "image", "a", "png", ""), new ArchiveContent(2, "image", "b", "png", "b.png"), new ArchiveContent(3, "audio", "c", "mp3", ""), new ArchiveContent(4, "audio", "d", "wav", "") } };
            // The archive is saved so the panel reads these four items.
            Data.SaveArchive();

            GameObject canvas = Build.Go("Canvas", null, false);
            buttons = Board.Buttons(canvas);
            // Each button's background has a blue of i / 10, and clicks go to the
            // SelectionHandler; the lambda reads selection at click time, after Open has assigned
            // it.
            for (int i = 0; i < 8; i++)
            {
                Button button = Board.Tool("Selection" + i, canvas);
                Build.Add<Image>("bg", button.gameObject).color = new Color(0, 0, i / 10f);
                button.onClick.AddListener(() => selection.OnSelected(button));
                selections.Add(button);
            }
            buttons.keepButtons.AddRange(selections);
            buttons.selectionButtons.AddRange(selections);
            canvas.SetActive(true);

            Data.CurrentProject = new Project { type = _type };
            GameObject bar = Build.Go("Bar", Build.Go("Left", Build.Go("Tools")), false);
            selection = bar.AddComponent<SelectionHandler>();
            selection.buttonsHandler = buttons;
            selection.selections = selections.ConvertAll(_b => _b.gameObject);
            selection.next = Build.Go("Next", bar);
            selection.previous = Build.Go("Previous", bar);
            selection.onSelected = new UnityEngine.Events.UnityEvent();

            selection.selectionPanel = Build.Go("Panel", null, false);
            panel = selection.selectionPanel.AddComponent<SelectionPanelHandler>();
            selection.selectionPanel.AddComponent<CanvasGroup>();
            panel.selectionSV = Build.Go("SV", Build.Add<ScrollRect>("Scroll", selection.selectionPanel).gameObject).transform;
            // Eleven fixed children lead the scroll view, and Thumbnails skips them to reach the
            // generated entries.
            for (int i = 0; i < 11; i++)
                Build.Add<Button>("Fixed" + i, panel.selectionSV.gameObject).gameObject.SetActive(false);
            panel.thumbGO = Build.Go("Thumb", null, false);
            Build.Add<Image>("bg", panel.thumbGO);
            RawImage image = Build.Add<RawImage>("image", panel.thumbGO);
            image.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            image.gameObject.AddComponent<AspectRatioFitter>();
            Build.Add<TextMeshProUGUI>("name", panel.thumbGO);
            Build.Go("delete_b", panel.thumbGO, false);
            bar.SetActive(true);
            selection.selectionPanel.SetActive(true);
            Host.RunFrames(3);
        }

        /// <summary>
        /// One digit per selection button, 1 when the button is active.
        /// </summary>
        private string Shown() => string.Concat(selections.Select(_b => _b.gameObject.activeSelf ? 1 : 0));
        private float Alpha => panel.GetComponent<CanvasGroup>().alpha;
        private Transform[] Thumbnails => panel.selectionSV.Cast<Transform>().Skip(11).ToArray();

        [Fact]
        public void MediaButtonFillsTheGridFromTheArchiveAndHidesItLater()
        {
            Open(0);
            Assert.Equal(Data.ContentType.concept, Data.CurrentContentType);
            // A project of type 0 shows buttons 0 to 4 and leaves only the concept button usable.
            Assert.Equal("11111000", Shown());
            Assert.True(selection.next.activeSelf);
            Assert.All(selections.Skip(1), _b => Assert.False(_b.interactable));

            selection.AllMarkersSelected();
            // Thumbnails load over several frames, so the test waits until every entry has a name.
            Host.RunUntil(() => Thumbnails.All(_t => _t.GetComponentInChildren<TextMeshProUGUI>().text != ""));
            Host.RunFrames(20);
            Assert.Equal(Data.ContentType.image, Data.CurrentContentType);
            Assert.True(selections.All(_b => _b.interactable));
            // Entries come newest id first: 2, then 1.
            Assert.Equal(new[] { "2", "1" }, Thumbnails.Select(_t => _t.name));
            Assert.Equal(new[] { "b", "a" }, Thumbnails.Select(_t => _t.GetComponentInChildren<TextMeshProUGUI>().text));
            // a is 40 by 20, wider than tall, so its width controls its height.
            Assert.Equal(AspectRatioFitter.AspectMode.WidthControlsHeight, Thumbnails[1].Find("image").GetComponent<AspectRatioFitter>().aspectMode);
            // Entries take the colour of the selected button's background, blue 0.1 for button 1.
            Assert.Equal(new Color(0, 0, 0.1f), Thumbnails[0].Find("bg").GetComponent<Image>().color);
            // Among the fixed children, only the third and fourth are shown for images.
            Assert.Equal(new[] { false, false, true, true, false }, panel.selectionSV.Cast<Transform>().Take(5).Select(_t => _t.gameObject.activeSelf));
            Assert.Equal((Color.white, Color.black), (selections[0].colors.normalColor, selections[1].colors.normalColor));

            panel.ShowDeleteButtons();
            Assert.All(Thumbnails, _t => Assert.True(_t.Find("delete_b").gameObject.activeSelf));
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
            Assert.All(Thumbnails, _t => Assert.False(_t.Find("delete_b").gameObject.activeSelf));

            // A touch puts off the hiding by PanelHideTime.
            Host.RunFrames(200);
            selection.OnSVTouching();
            Host.RunFrames(200);
            // 200 frames after the touch the panel is still shown; by 280 it has faded and button
            // 1 is released.
            Assert.Equal(1f, Alpha);
            Host.RunFrames(80);
            Assert.Equal(0f, Alpha);
            Assert.Equal(Color.white, selections[1].colors.normalColor);
        }

        [Fact]
        public void MarkerlessProjectsPageWithoutTheConceptButton()
        {
            Open(1);
            // Type 1 hides the concept button and shows buttons 1 to 5.
            Assert.Equal("01111100", Shown());

            selection.Next();
            // The second page holds buttons 6 and 7, and only previous is offered.
            Assert.Equal("00000011", Shown());
            Assert.True(selection.previous.activeSelf && !selection.next.activeSelf);

            selection.Previous();
            Assert.Equal("01111100", Shown());

            // Audio items show the bundled blank picture and their names.
            selections[2].onClick.Invoke();
            // Audio entries have no picture files; the test expects both names and no logged
            // errors.
            Assert.True(Host.RunUntil(() => Thumbnails.Length == 2 && Thumbnails.All(_t => _t.GetComponentInChildren<TextMeshProUGUI>().text != "")));
            Assert.Equal(new[] { "d", "c" }, Thumbnails.Select(_t => _t.GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.Empty(Host.Errors);

            // Pressing the selected button again hides the grid.
            selections[3].onClick.Invoke();
            Host.RunFrames(20);
            Assert.Equal(Data.ContentType.video, Data.CurrentContentType);
            Assert.Equal(1f, Alpha);

            // Pressing the selected button again hides the panel, and the handler then returns
            // false for a release of that button.
            selections[3].onClick.Invoke();
            Host.RunFrames(20);
            Assert.Equal(0f, Alpha);
            Assert.False(buttons.OnButtonReleased(selections[3], true));
        }
    }
}
