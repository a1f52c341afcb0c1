using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// J25: UINavigation moves the focus with Tab and clicks with keypad Enter.
    /// </summary>
    public class KeyboardNavigationTests
    {
        private readonly EventSystem system;
        private readonly Button ok;
        private readonly TMP_InputField nameField;
        private readonly Button send;
        private int okClicks;
        private int sendClicks;

        // A form as the scene holds it: a button, a hidden element, an input field and a button.
        public KeyboardNavigationTests()
        {
            Host.Reset();
            system = UiScene.MakeEventSystem();
            GameObject form = UiScene.Make("Form");
            ok = UiScene.Make("Ok", form).AddComponent<Button>();
            ok.onClick.AddListener(() => okClicks++);
            GameObject hidden = UiScene.Make("Hidden", form, false);
            nameField = UiScene.Make("Name", form).AddComponent<TMP_InputField>();
            send = UiScene.Make("Send", form).AddComponent<Button>();
            send.onClick.AddListener(() => sendClicks++);

            GameObject navigation = UiScene.Make("Navigation", form, false);
            navigation.AddComponent<UINavigation>().uiElements = new List<GameObject> { ok.gameObject, hidden, nameField.gameObject, send.gameObject };
            navigation.SetActive(true);
        }

        private static void Press(KeyCode _key)
        {
            Host.KeysDown.Add(_key);
            Host.RunFrame();
        }

        [Fact]
        public void TabSkipsHiddenFocusesFieldsWrapsAndEnterClicksTheFocusedButton()
        {
            Assert.Same(ok.gameObject, system.currentSelectedGameObject);

            Press(KeyCode.Tab);
            Assert.Same(nameField.gameObject, system.currentSelectedGameObject);
            Assert.True(nameField.isFocused);

            Press(KeyCode.Tab);
            Assert.Same(send.gameObject, system.currentSelectedGameObject);
            Assert.False(nameField.isFocused);

            Press(KeyCode.Tab);
            Assert.Same(ok.gameObject, system.currentSelectedGameObject);

            Press(KeyCode.KeypadEnter);
            Assert.Equal(1, okClicks);
            Assert.Same(nameField.gameObject, system.currentSelectedGameObject);
        }

        [Fact]
        public void EnterOnAFieldClicksTheNextInteractableButtonAndMovesPastIt()
        {
            Press(KeyCode.Tab);
            send.interactable = false;
            Press(KeyCode.KeypadEnter);
            Assert.Equal(0, sendClicks);
            Assert.Same(nameField.gameObject, system.currentSelectedGameObject);

            send.interactable = true;
            Press(KeyCode.KeypadEnter);
            Assert.Equal(1, sendClicks);
            Assert.Same(ok.gameObject, system.currentSelectedGameObject);
        }

        [Fact]
        public void AClickOnAListedElementOverTheUIResumesTabFromIt()
        {
            system.SetSelectedGameObject(send.gameObject);
            Host.MouseButtonsDown[0] = true;
            Press(KeyCode.Tab);
            Assert.Same(nameField.gameObject, system.currentSelectedGameObject);

            system.SetSelectedGameObject(send.gameObject);
            Host.PointerOverUI = true;
            Host.MouseButtonsDown[0] = true;
            Press(KeyCode.Tab);
            Assert.Same(ok.gameObject, system.currentSelectedGameObject);
        }
    }
}
