using System;
using com.pelvania.blackboard;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Common
{
    /// <summary>
    /// J24: the button classes colour themselves for each state.
    /// </summary>
    public class ButtonLooksTests
    {
        private static readonly Color Normal = new Color(1, 0, 0, 1);
        private static readonly Color Highlighted = new Color(0, 1, 0, 1);
        private static readonly Color Pressed = new Color(0, 0, 1, 1);
        private static readonly Color Selected = new Color(1, 1, 0, 1);
        private static readonly Color Disabled = new Color(0.5f, 0.5f, 0.5f, 1);

        public ButtonLooksTests()
        {
            Host.Reset();
            UiScene.MakeEventSystem();
        }

        private static ColorBlock Block()
        {
            ColorBlock block = ColorBlock.defaultColorBlock;
            block.normalColor = Normal;
            block.highlightedColor = Highlighted;
            block.pressedColor = Pressed;
            block.selectedColor = Selected;
            block.disabledColor = Disabled;
            return block;
        }

        // A button as the scene holds it: parent, then the graphic with the button, then the label.
        private static T MakeButton<T>(GameObject _parent, out Image _graphic, out TextMeshProUGUI _label) where T : Button
        {
            GameObject graphic = UiScene.Make("Graphic", _parent);
            _graphic = graphic.AddComponent<Image>();
            _label = UiScene.Make("Label", _parent).AddComponent<TextMeshProUGUI>();
            T button = graphic.AddComponent<T>();
            button.colors = Block();
            return button;
        }

        [Fact]
        public void UIButtonTintsGraphicAndLabelAsThePointerAndInteractableChange()
        {
            UIButton button = MakeButton<UIButton>(UiScene.Make("Button"), out Image graphic, out TextMeshProUGUI label);
            Assert.Equal(Normal, graphic.color);

            button.OnPointerEnter(UiScene.Pointer());
            Assert.Equal(Highlighted, graphic.color);
            Assert.Equal(Highlighted, label.color);

            button.OnPointerDown(UiScene.Pointer());
            Assert.Equal(Pressed, label.color);

            button.OnPointerUp(UiScene.Pointer());
            Assert.Equal(Selected, graphic.color);

            button.interactable = false;
            Assert.Equal(Disabled, graphic.color);
            Assert.Equal(Disabled, label.color);
        }

        [Fact]
        public void UIButtonTintsOnlyWhileActiveAndOnlyWithColorTint()
        {
            GameObject parent = UiScene.Make("Button", null, false);
            UIButton button = MakeButton<UIButton>(parent, out Image graphic, out TextMeshProUGUI label);
            button.interactable = false;
            Assert.Equal(Color.white, graphic.color);

            parent.SetActive(true);
            Assert.Equal(Disabled, label.color);

            Assert.Throws<NotSupportedException>(() => button.transition = Selectable.Transition.SpriteSwap);
        }

        [Fact]
        public void UICircleButtonShowsItsIndicatorWhilePressedOrSelectedUnlessHome()
        {
            GameObject parent = UiScene.Make("Circle");
            Image indicator = UiScene.Make("Indicator", parent, false).AddComponent<Image>();
            UICircleButton button = MakeButton<UICircleButton>(parent, out Image graphic, out TextMeshProUGUI label);

            button.Select();
            Assert.True(indicator.gameObject.activeSelf);
            Assert.Equal(Selected, graphic.color);
            Assert.Equal(Highlighted, indicator.color);
            Assert.Equal(Highlighted, label.color);

            EventSystem.current.SetSelectedGameObject(null);
            Assert.False(indicator.gameObject.activeSelf);
            Assert.Equal(Normal, label.color);

            button.homeButton = true;
            button.OnPointerDown(UiScene.Pointer());
            Assert.False(indicator.gameObject.activeSelf);
            Assert.Equal(Normal, graphic.color);
        }

        [Fact]
        public void SelectionAndToolsButtonsTintTheirParentAndToolsBgTakesTheTextColour()
        {
            GameObject selectionParent = UiScene.Make("Selection");
            Image selectionBack = selectionParent.AddComponent<Image>();
            SelectionButton selection = MakeButton<SelectionButton>(selectionParent, out Image selectionGraphic, out _);
            selection.OnPointerEnter(UiScene.Pointer());
            Assert.Equal(Highlighted, selectionBack.color);
            Assert.Equal(Highlighted, selectionGraphic.color);

            GameObject toolsParent = UiScene.Make("Tools");
            Image toolsBack = toolsParent.AddComponent<Image>();
            Image bg = UiScene.Make("bg", toolsParent).AddComponent<Image>();
            ToolsButton tools = MakeButton<ToolsButton>(toolsParent, out _, out TextMeshProUGUI toolsLabel);
            Assert.Equal(Pressed, bg.color);

            tools.OnPointerDown(UiScene.Pointer());
            Assert.Equal(Pressed, toolsBack.color);
            Assert.Equal(Pressed, toolsLabel.color);
            Assert.Equal(Normal, bg.color);
        }

        [Fact]
        public void SwitchButtonColoursTheClickedSideAndFiresItsEvent()
        {
            SwitchButton switcher = UiScene.Make("Switch").AddComponent<SwitchButton>();
            Button[] buttons = new Button[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject go = UiScene.Make("Button" + i);
                go.AddComponent<Image>();
                UiScene.Make("Label", go).AddComponent<TextMeshProUGUI>();
                buttons[i] = go.AddComponent<Button>();
                Button clicked = buttons[i];
                buttons[i].onClick.AddListener(() => switcher.SwitchPressed(clicked));
            }
            switcher.button1 = buttons[0];
            switcher.button2 = buttons[1];
            switcher.enabledColor = Highlighted;
            switcher.enabledTextColor = Normal;
            switcher.disabledColor = Disabled;
            switcher.disabledTextColor = Pressed;
            int first = 0, second = 0;
            switcher.onFirstPressed = new UnityEvent();
            switcher.onFirstPressed.AddListener(() => first++);
            switcher.onSecondPressed = new UnityEvent();
            switcher.onSecondPressed.AddListener(() => second++);

            buttons[1].OnPointerClick(UiScene.Pointer());
            Assert.Equal((0, 1), (first, second));
            Assert.Equal(Highlighted, buttons[1].targetGraphic.color);
            Assert.Equal(Pressed, buttons[0].GetComponentInChildren<TextMeshProUGUI>().color);

            switcher.Reset();
            Assert.Equal(Highlighted, buttons[0].targetGraphic.color);
            Assert.Equal(Disabled, buttons[1].targetGraphic.color);
            Assert.Equal((0, 1), (first, second));

            buttons[0].OnPointerClick(UiScene.Pointer());
            Assert.Equal((1, 1), (first, second));
        }

        [Fact]
        public void NewButtonFiresOnPressAndSelection3DButtonOnDownAndUp()
        {
            NewButton newButton = UiScene.Make("New").AddComponent<NewButton>();
            int clicks = 0;
            newButton.onClick.AddListener(() => clicks++);
            newButton.OnPointerEnter(UiScene.Pointer());
            Assert.Equal(0, clicks);
            newButton.OnPointerDown(UiScene.Pointer());
            Assert.Equal(1, clicks);

            Selection3DButton button3D = UiScene.Make("3D").AddComponent<Selection3DButton>();
            string events = "";
            button3D.onButtonDown.AddListener(() => events += "down ");
            button3D.onButtonUp.AddListener(() => events += "up");
            button3D.OnPointerDown(UiScene.Pointer());
            button3D.OnPointerUp(UiScene.Pointer());
            Assert.Equal("down up", events);
        }
    }
}
