/*
 * A Button with an icon, a label and a separate bg image, whose colours swap between the pressed
 * state and the other states. In each state the icon, the parent's first text and the parent's
 * Image get the state colour. The parent's bg child gets the opposite colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace com.pelvania.blackboard
{
	public class ToolsButton : Button
	{
        /// <summary>
        /// The empty body means no base-class Start logic runs for this button.
        /// </summary>
        protected override void Start() {}

        // sobrecargem la funció intern base perquè quan estigui seleccionat canviï de color però no quedi focusat
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            Color tintColor;
            Color bgColor;

            // Normal gives a normalColor icon on a pressedColor background. Pressed gives a
            // pressedColor icon on a normalColor background, so a press inverts the two colours.
            // Any unlisted state gives black on white.
            switch (state)
            {
                case SelectionState.Normal:
                    tintColor = colors.normalColor;
                    bgColor = colors.pressedColor;
                    break;
                case SelectionState.Highlighted:
                    tintColor = colors.highlightedColor;
                    bgColor = colors.pressedColor;
                    break;
                case SelectionState.Pressed:
                    tintColor = colors.pressedColor;
                    bgColor = colors.normalColor;
                    break;
                case SelectionState.Selected:
                    tintColor = colors.selectedColor;
                    bgColor = colors.pressedColor;
                    break;
                case SelectionState.Disabled:
                    tintColor = colors.disabledColor;
                    bgColor = colors.pressedColor;
                    break;
                default:
                    tintColor = Color.black;
                    bgColor = Color.white;
                    break;
            }

            if (gameObject.activeInHierarchy)
            {
                switch (transition)
                {
                    case Transition.ColorTint:
                        targetGraphic.color = tintColor;
                        targetGraphic.transform.parent.GetComponentInChildren<TextMeshProUGUI>().color = tintColor;
                        targetGraphic.transform.parent.GetComponent<Image>().color = tintColor;
                        // The parent must have a child named bg.
                        targetGraphic.transform.parent.Find("bg").GetComponent<Image>().color = bgColor;
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
            }
        }
    }
}
