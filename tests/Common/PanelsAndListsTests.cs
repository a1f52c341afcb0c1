using System.Collections.Generic;
using com.pelvania.projects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// J27: panels that close on outside clicks, check-box lists, scene buttons and the tags list.
    /// </summary>
    public class PanelsAndListsTests
    {
        public PanelsAndListsTests()
        {
            Host.Reset();
            UiScene.MakeEventSystem();
        }

        // A click that selects the object (or nothing), then the frame that sees the button down.
        private static void Click(GameObject _selected)
        {
            EventSystem.current.SetSelectedGameObject(_selected);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
        }

        [Fact]
        public void TagsListKeepsItsOrderAndATrailingBlankField()
        {
            GameObject tags = UiScene.Make("Tags");
            GameObject template = UiScene.Make("Tag", tags, false);
            template.AddComponent<TMP_InputField>();
            GameObject blank = UiScene.Make("Tag", tags);
            blank.AddComponent<TMP_InputField>();
            HashtagSVHandler handler = UiScene.Make("Handler").AddComponent<HashtagSVHandler>();
            handler.hashtag = template;
            List<string> published = null;
            handler.onHashtagListUpdated.AddListener(_list => published = new List<string>(_list));

            // The field's end of edit, as the scene wires it.
            void Type(int _child, string _text)
            {
                GameObject field = tags.transform.GetChild(_child).gameObject;
                field.GetComponent<TMP_InputField>().text = _text;
                handler.CheckIfEmpty(field);
                Host.RunFrame();
            }

            Type(1, "math");
            Type(2, "art");
            Assert.Equal(new[] { "math", "art" }, published);
            Assert.Equal(4, tags.transform.childCount);
            Assert.Equal("", tags.transform.GetChild(3).GetComponent<TMP_InputField>().text);

            Type(1, "music");
            Assert.Equal(new[] { "music", "art" }, published);

            Type(1, "");
            Assert.Equal(new[] { "art" }, published);
            Assert.Equal(3, tags.transform.childCount);

            Type(2, "");
            Assert.Equal(new[] { "art" }, handler.HashtagList);
            Assert.Equal(3, tags.transform.childCount);
        }

        [Fact]
        public void HideMeOnClickClosesItsPanelOnAClickThatSelectsSomethingOutside()
        {
            GameObject panel = UiScene.Make("Panel", null, false);
            GameObject option = UiScene.Make("Option", panel);
            GameObject menu = UiScene.Make("Menu");
            Button button = menu.AddComponent<Button>();
            HideMeOnClick hide = menu.AddComponent<HideMeOnClick>();
            hide.myPanel = panel;
            button.onClick.AddListener(() => { panel.SetActive(!panel.activeSelf); hide.SwitchButton(); });
            GameObject elsewhere = UiScene.Make("Elsewhere");

            Click(menu);
            button.OnPointerClick(UiScene.Pointer());
            Click(option);
            Click(null);
            Click(menu);
            Assert.True(panel.activeSelf);

            Click(elsewhere);
            Assert.False(panel.activeSelf);
            Click(option);
            Assert.False(panel.activeSelf);
        }

        [Fact]
        public void MultipleSelectionShowsAndClearsEveryCheckBox()
        {
            GameObject list = UiScene.Make("List");
            GameObject content = UiScene.Make("Content", UiScene.Make("Viewport", UiScene.Make("Scroll", list)));
            Button[] items = new Button[3];
            Toggle[] checks = new Toggle[3];
            for (int i = 0; i < 3; i++)
            {
                items[i] = UiScene.Make("Item" + i, content).AddComponent<Button>();
                GameObject check = UiScene.Make("Check", items[i].gameObject, i < 2);
                checks[i] = check.AddComponent<Toggle>();
                check.AddComponent<CanvasGroup>().alpha = 0;
            }
            MultipleSelection selection = list.AddComponent<MultipleSelection>();
            Host.RunFrame();

            EventSystem.current.SetSelectedGameObject(items[0].gameObject);
            selection.ShowCheckBoxes(items[1]);
            selection.ShowCheckBoxes(items[0]);
            Assert.Null(EventSystem.current.currentSelectedGameObject);
            Assert.All(checks, _check => Assert.Equal(1f, _check.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(new[] { false, true, false }, new[] { checks[0].isOn, checks[1].isOn, checks[2].isOn });

            EventSystem.current.SetSelectedGameObject(items[2].gameObject);
            selection.OnSimpleClick(items[2]);
            Assert.Null(EventSystem.current.currentSelectedGameObject);

            selection.HideCheckBoxes();
            Assert.All(checks, _check => Assert.Equal((0f, false), (_check.GetComponent<CanvasGroup>().alpha, _check.isOn)));
            EventSystem.current.SetSelectedGameObject(items[2].gameObject);
            selection.OnSimpleClick(items[2]);
            Assert.NotNull(EventSystem.current.currentSelectedGameObject);
        }

        [Fact]
        public void ScenesUIHandlerDisablesEditAndDeleteOnAClickElsewhere()
        {
            ScenesUIHandler handler = UiScene.Make("Scenes").AddComponent<ScenesUIHandler>();
            handler.edit = UiScene.Make("Edit").AddComponent<Button>();
            handler.delete = UiScene.Make("Delete").AddComponent<Button>();
            GameObject thumb = UiScene.Make("Thumb");
            thumb.tag = "SceneThumb";

            Click(thumb);
            Click(handler.delete.gameObject);
            Click(null);
            Assert.True(handler.edit.interactable && handler.delete.interactable);

            Click(UiScene.Make("Background"));
            Assert.False(handler.edit.interactable || handler.delete.interactable);
        }
    }
}
