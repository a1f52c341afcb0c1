/*
 * Drives UINavigation through the host's key and mouse state, one frame per key, and checks which
 * object the EventSystem holds selected after each step. The single fact walks a list of four
 * entries, one of them hidden, with Tab, keypad Enter, and mouse presses on and off the UI.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Common.UiScene;

namespace Tests.Common
{
    // UINavigation moves the focus with Tab and clicks with keypad Enter.
    public class KeyboardNavigationTests
    {
        public KeyboardNavigationTests()
        {
            Host.Reset();
        }

        /// <summary>
        /// Registers the key with the host, then runs one frame, so each call is one frame of
        /// keyboard input.
        /// </summary>
        private static void Press(KeyCode _key)
        {
            Host.KeysDown.Add(_key);
            Host.RunFrame();
        }

        [Fact]
        public void TabSkipsHiddenFocusesFieldsWrapsAndResumesFromAClickOverTheUI_EnterClicksTheFocusedOrNextButton()
        {
            EventSystem system = MakeEventSystem();
            GameObject form = Make("Form");
            int okClicks = 0, sendClicks = 0;
            GameObject ok = Make("Ok", form);
            ok.AddComponent<Button>().onClick.AddListener(() => okClicks++);
            GameObject hidden = Make("Hidden", form, false);
            GameObject name = Make("Name", form);
            TMP_InputField nameField = name.AddComponent<TMP_InputField>();
            GameObject sendGo = Make("Send", form);
            Button send = sendGo.AddComponent<Button>();
            send.onClick.AddListener(() => sendClicks++);
            // The navigation starts inactive and is switched on only after its list is filled;
            // activation selects the first entry, ok.
            GameObject navigation = Make("Navigation", form, false);
            navigation.AddComponent<UINavigation>().uiElements = new List<GameObject> { ok, hidden, name, sendGo };
            navigation.SetActive(true);
            Assert.Same(ok, system.currentSelectedGameObject);

            // Tab passes over the inactive Hidden entry, and landing on an input field also
            // focuses it.
            Press(KeyCode.Tab);
            Assert.Same(name, system.currentSelectedGameObject);
            Assert.True(nameField.isFocused);

            Press(KeyCode.Tab);
            Assert.Same(sendGo, system.currentSelectedGameObject);

            Press(KeyCode.Tab);
            Assert.Same(ok, system.currentSelectedGameObject);

            // Enter on the selected button clicks it and moves the selection to the next shown
            // entry.
            Press(KeyCode.KeypadEnter);
            Assert.Equal(1, okClicks);
            Assert.Same(name, system.currentSelectedGameObject);

            send.interactable = false;
            // From the name field, Enter goes to send, the next button; while send is not
            // interactable, nothing is clicked and the selection stays.
            Press(KeyCode.KeypadEnter);
            Assert.Equal(0, sendClicks);
            Assert.Same(name, system.currentSelectedGameObject);

            send.interactable = true;
            Press(KeyCode.KeypadEnter);
            Assert.Equal(1, sendClicks);
            Assert.Same(ok, system.currentSelectedGameObject);

            // After a mouse press off the UI, Tab moves on from ok, where the navigation last put
            // the selection, rather than from send. Over the UI, the press makes send the place to
            // move on from, so Tab wraps to ok.
            system.SetSelectedGameObject(sendGo);
            Host.MouseButtonsDown[0] = true;
            Press(KeyCode.Tab);
            Assert.Same(name, system.currentSelectedGameObject);

            system.SetSelectedGameObject(sendGo);
            Host.PointerOverUI = true;
            Host.MouseButtonsDown[0] = true;
            Press(KeyCode.Tab);
            Assert.Same(ok, system.currentSelectedGameObject);
        }
    }
}
