/*
 * Checks how the project's button components recolour their graphic, label and nearby Images as
 * pointer, selection and interactable state change, and the order in which switch and press-driven
 * buttons raise their events. Buttons come from MakeButton, which stacks an Image, a TextMeshPro
 * label and the button in one hierarchy under a five-colour ColorBlock. Pointer input is sent by
 * calling the handler methods directly with fresh PointerEventData. Each assertion then reads back
 * the colours those calls left behind.
 */
using System;
using com.pelvania.blackboard;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Tests.Common.UiScene;

namespace Tests.Common
{
    // The button classes colour themselves for each state.
    public class ButtonLooksTests
    {
        /// <summary>
        /// Five distinct colours, one for each ColorBlock slot, so every assertion can tell from a
        /// colour alone which state a graphic or label is showing.
        /// </summary>
        private static readonly Color Normal = new Color(1, 0, 0, 1);
        private static readonly Color Highlighted = new Color(0, 1, 0, 1);
        private static readonly Color Pressed = new Color(0, 0, 1, 1);
        private static readonly Color Selected = new Color(1, 1, 0, 1);
        private static readonly Color Disabled = new Color(0.5f, 0.5f, 0.5f, 1);

        /// <summary>
        /// xUnit makes a new instance for each fact, so the reset and a new EventSystem come before
        /// every test; Pointer builds its data from EventSystem.current, so the system must exist
        /// first.
        /// </summary>
        public ButtonLooksTests()
        {
            Host.Reset();
            MakeEventSystem();
        }

        // Parent, then the graphic with the button and its label.
        private static T MakeButton<T>(GameObject _parent, out Image _graphic, out TextMeshProUGUI _label) where T : Button
        {
            // The label is a child of the graphic, and the button goes on the graphic's own object
            // after its Image; the SwitchButton fact later reads that Image back through
            // targetGraphic.
            GameObject graphic = Make("Graphic", _parent);
            _graphic = graphic.AddComponent<Image>();
            _label = Make("Label", graphic).AddComponent<TextMeshProUGUI>();
            T button = graphic.AddComponent<T>();
            button.colors = new ColorBlock { normalColor = Normal, highlightedColor = Highlighted, pressedColor = Pressed, selectedColor = Selected, disabledColor = Disabled };
            return button;
        }

        [Fact]
        public void UIButtonTintsGraphicAndLabelAsThePointerAndInteractableChange_OnlyWhileActiveAndOnlyWithColorTint()
        {
            // The label follows the same state colours as the graphic: both turn Highlighted on
            // enter, and the label turns Pressed on down. After the release the graphic shows
            // Selected, not Normal.
            UIButton button = MakeButton<UIButton>(Make("Button"), out Image graphic, out TextMeshProUGUI label);
            button.OnPointerEnter(Pointer());
            Assert.Equal((Highlighted, Highlighted), (graphic.color, label.color));
            button.OnPointerDown(Pointer());
            Assert.Equal(Pressed, label.color);
            button.OnPointerUp(Pointer());
            Assert.Equal(Selected, graphic.color);
            button.interactable = false;
            Assert.Equal((Disabled, Disabled), (graphic.color, label.color));

            // With the parent inactive, turning interactable back on leaves the Disabled tint in
            // place; the colours catch up only on reactivation, when the label shows Normal.
            button.transform.parent.gameObject.SetActive(false);
            button.interactable = true;
            Assert.Equal(Disabled, graphic.color);
            button.transform.parent.gameObject.SetActive(true);
            Assert.Equal(Normal, label.color);
            // Only the colour tint transition is accepted; assigning sprite swap throws.
            Assert.Throws<NotSupportedException>(() => button.transition = Selectable.Transition.SpriteSwap);
        }

        [Fact]
        public void UICircleButtonShowsItsIndicatorWhilePressedOrSelectedUnlessHome_SelectionAndToolsButtonsTintTheirParent()
        {
            GameObject parent = Make("Circle");
            // The indicator sits beside the graphic under one parent and starts inactive;
            // selecting shows it tinted Highlighted, and clearing the selection hides it again.
            Image indicator = Make("Indicator", parent, false).AddComponent<Image>();
            UICircleButton button = MakeButton<UICircleButton>(parent, out Image graphic, out TextMeshProUGUI label);

            button.Select();
            Assert.True(indicator.gameObject.activeSelf);
            Assert.Equal((Selected, Highlighted, Highlighted), (graphic.color, indicator.color, label.color));

            EventSystem.current.SetSelectedGameObject(null);
            Assert.False(indicator.gameObject.activeSelf);
            Assert.Equal(Normal, label.color);

            // As a home button, a press neither shows the indicator nor tints the graphic Pressed:
            // it stays Normal.
            button.homeButton = true;
            button.OnPointerDown(Pointer());
            Assert.False(indicator.gameObject.activeSelf);
            Assert.Equal(Normal, graphic.color);

            GameObject selectionParent = Make("Selection");
            Image selectionBack = selectionParent.AddComponent<Image>();
            SelectionButton selection = MakeButton<SelectionButton>(selectionParent, out Image selectionGraphic, out _);
            selection.OnPointerEnter(Pointer());
            Assert.Equal((Highlighted, Highlighted), (selectionBack.color, selectionGraphic.color));

            GameObject toolsParent = Make("Tools");
            Image toolsBack = toolsParent.AddComponent<Image>();
            Image bg = Make("bg", toolsParent).AddComponent<Image>();
            ToolsButton tools = MakeButton<ToolsButton>(toolsParent, out _, out TextMeshProUGUI toolsLabel);
            // bg already holds the Pressed colour right after the button is added, before any
            // event; a press then gives Pressed to the parent Image and the label and turns bg to
            // Normal.
            Assert.Equal(Pressed, bg.color);
            tools.OnPointerDown(Pointer());
            Assert.Equal((Pressed, Pressed, Normal), (toolsBack.color, toolsLabel.color, bg.color));
        }

        [Fact]
        public void SwitchButtonColoursThePressedSideAndFiresItsEvent_NewAndSelection3DButtonsFireOnPress()
        {
            SwitchButton switcher = Make("Switch").AddComponent<SwitchButton>();
            Button[] buttons = { MakeButton<Button>(null, out _, out _), MakeButton<Button>(null, out _, out _) };
            switcher.button1 = buttons[0];
            switcher.button2 = buttons[1];
            // The switch colours reuse the fixture colours as markers: the pressed side gets
            // Selected with Normal text, the other side gets Disabled with Pressed text.
            switcher.enabledColor = Selected;
            switcher.enabledTextColor = Normal;
            switcher.disabledColor = Disabled;
            switcher.disabledTextColor = Pressed;
            // Every listener appends one word, so the final string records which events fired and
            // in what order.
            string events = "";
            switcher.onFirstPressed = new UnityEvent();
            switcher.onFirstPressed.AddListener(() => events += "first ");
            switcher.onSecondPressed = new UnityEvent();
            switcher.onSecondPressed.AddListener(() => events += "second ");

            // Pressing the second side fires onSecondPressed and colours buttons[1] as enabled and
            // buttons[0] as disabled.
            switcher.SwitchPressed(buttons[1]);
            // The buttons' own state tints leave the switch's colours alone.
            buttons[1].OnPointerEnter(Pointer());
            buttons[0].OnPointerDown(Pointer());
            Assert.Equal((Selected, Disabled, Pressed), (buttons[1].targetGraphic.color, buttons[0].targetGraphic.color, buttons[0].GetComponentInChildren<TextMeshProUGUI>().color));
            // Reset restores the first side's look without firing either event.
            switcher.Reset();
            Assert.Equal((Selected, Disabled), (buttons[0].targetGraphic.color, buttons[1].targetGraphic.color));
            switcher.SwitchPressed(buttons[0]);

            NewButton newButton = Make("New").AddComponent<NewButton>();
            newButton.onClick.AddListener(() => events += "press ");
            // NewButton fires onClick on pointer down alone; no pointer up is sent.
            newButton.OnPointerDown(Pointer());
            Selection3DButton button3D = Make("3D").AddComponent<Selection3DButton>();
            button3D.onButtonDown.AddListener(() => events += "down ");
            button3D.onButtonUp.AddListener(() => events += "up");
            button3D.OnPointerDown(Pointer());
            button3D.OnPointerUp(Pointer());
            Assert.Equal("second first press down up", events);
        }
    }
}
