/*
 * Checks UI handlers that react to the EventSystem's selection and to clicks: a tags list that
 * adds and drops input fields, a panel that hides on clicks outside it, the scene menu's edit and
 * delete buttons, and check boxes for multiple selection. Click gives a mouse press by setting the
 * selected object and running one frame with the left button down. Asserts read active and
 * interactable flags, child counts, toggle states and the published tag list.
 */
using com.pelvania.projects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Common.UiScene;

namespace Tests.Common
{
    // Panels that close on outside clicks, check-box lists, scene buttons and the tags list.
    public class PanelsAndListsTests
    {
        public PanelsAndListsTests()
        {
            Host.Reset();
            MakeEventSystem();
        }

        // A click that selects the object (or nothing).
        private static void Click(GameObject _selected)
        {
            // The selection is set before the frame runs with the left button down, so that frame
            // has both the press and what it selected.
            EventSystem.current.SetSelectedGameObject(_selected);
            Host.MouseButtonsDown[0] = true;
            Host.RunFrame();
        }

        [Fact]
        public void TagsListKeepsItsOrderAndATrailingBlankField()
        {
            GameObject tags = Make("Tags");
            // Child 0 is the inactive template given to the handler, so typed fields start at
            // child 1, which at first is the one blank field.
            GameObject template = Make("Tag", tags, false);
            template.AddComponent<TMP_InputField>();
            Make("Tag", tags).AddComponent<TMP_InputField>();
            HashtagSVHandler handler = Make("Handler").AddComponent<HashtagSVHandler>();
            handler.hashtag = template;
            string published = null;
            // The published list is joined with spaces so its order can be checked as one string.
            handler.onHashtagListUpdated.AddListener(_list => published = string.Join(" ", _list));

            // The field's end of edit, as the scene wires it.
            void Type(int _child, string _text)
            {
                GameObject field = tags.transform.GetChild(_child).gameObject;
                field.GetComponent<TMP_InputField>().text = _text;
                handler.CheckIfEmpty(field);
                Host.RunFrame();
            }

            // Filling the last blank adds a new blank after it, which is why art can be typed into
            // child 2; the template plus three fields makes 4 children.
            Type(1, "math");
            Type(2, "art");
            Assert.Equal("math art", published);
            Assert.Equal(4, tags.transform.childCount);

            Type(1, "music");
            Assert.Equal("music art", published);

            // Clearing a filled field removes it, so art moves up to child 1 and the count falls
            // to 3.
            Type(1, "");
            Assert.Equal("art", published);
            Assert.Equal(3, tags.transform.childCount);

            // Clearing the trailing blank field leaves that field in place and the list unchanged.
            Type(2, "");
            Assert.Equal(new[] { "art" }, handler.HashtagList);
            Assert.Equal(3, tags.transform.childCount);
        }

        [Fact]
        public void HideMeOnClickAndScenesUIHandlerReactOnlyToAClickThatSelectsSomethingOutside()
        {
            // The menu's panel holds the scene thumbnail and the edit and delete buttons.
            GameObject panel = Make("Panel", null, false);
            ScenesUIHandler handler = Make("Scenes").AddComponent<ScenesUIHandler>();
            handler.edit = Make("Edit", panel).AddComponent<Button>();
            handler.delete = Make("Delete", panel).AddComponent<Button>();
            GameObject thumb = Make("Thumb", panel);
            // The SceneThumb tag marks the thumbnail; clicks on it or on the panel's buttons keep
            // the panel open and both buttons usable.
            thumb.tag = "SceneThumb";
            GameObject menu = Make("Menu");
            Button button = menu.AddComponent<Button>();
            HideMeOnClick hide = menu.AddComponent<HideMeOnClick>();
            hide.myPanel = panel;
            button.onClick.AddListener(() => { panel.SetActive(!panel.activeSelf); hide.SwitchButton(); });
            GameObject elsewhere = Make("Elsewhere");

            button.onClick.Invoke();
            Click(thumb);
            Click(handler.delete.gameObject);
            // Click(null) selects nothing, so it does not count as a click outside.
            Click(null);
            Assert.True(panel.activeSelf && handler.edit.interactable && handler.delete.interactable);

            // Clicking the menu itself keeps the panel open but makes edit and delete
            // non-interactable; two clicks elsewhere then hide the panel.
            Click(menu);
            Assert.True(panel.activeSelf);
            Assert.False(handler.edit.interactable || handler.delete.interactable);

            Click(elsewhere);
            Click(elsewhere);
            Assert.False(panel.activeSelf);
        }

        [Fact]
        public void MultipleSelectionShowsAndClearsEveryCheckBox()
        {
            GameObject list = Make("List");
            GameObject content = Make("Content", Make("Viewport", Make("Scroll", list)));
            Button[] items = new Button[3];
            Toggle[] checks = new Toggle[3];
            for (int i = 0; i < 3; i++)
            {
                items[i] = Make("Item" + i, content).AddComponent<Button>();
                // Only the third check box starts inactive, yet showing the boxes still sets its
                // alpha to 1.
                GameObject check = Make("Check", items[i].gameObject, i < 2);
                checks[i] = check.AddComponent<Toggle>();
                check.AddComponent<CanvasGroup>().alpha = 0;
            }
            MultipleSelection selection = list.AddComponent<MultipleSelection>();
            Host.RunFrame();

            EventSystem.current.SetSelectedGameObject(items[0].gameObject);
            selection.ShowCheckBoxes(items[1]);
            // Only the first call's item ends up checked; the call for item 0 leaves its box off.
            selection.ShowCheckBoxes(items[0]);
            Assert.Null(EventSystem.current.currentSelectedGameObject);
            Assert.All(checks, _check => Assert.Equal(1f, _check.GetComponent<CanvasGroup>().alpha));
            Assert.Equal(new[] { false, true, false }, new[] { checks[0].isOn, checks[1].isOn, checks[2].isOn });

            EventSystem.current.SetSelectedGameObject(items[2].gameObject);
            // While the boxes show, a simple click clears the selection; after HideCheckBoxes, the
            // same click leaves it.
            selection.OnSimpleClick(items[2]);
            Assert.Null(EventSystem.current.currentSelectedGameObject);

            selection.HideCheckBoxes();
            Assert.All(checks, _check => Assert.Equal((0f, false), (_check.GetComponent<CanvasGroup>().alpha, _check.isOn)));
            EventSystem.current.SetSelectedGameObject(items[2].gameObject);
            selection.OnSimpleClick(items[2]);
            Assert.NotNull(EventSystem.current.currentSelectedGameObject);
        }
    }
}
