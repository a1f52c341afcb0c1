using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace com.pelvania.blackboard
{
	public class ToolsButton : Button
	{
        /// <summary>
        /// Empty Start skips the base Button startup.
        /// </summary>
        protected override void Start() {}

        // sobrecargem la funció intern base perquè quan estigui seleccionat canviï de color però no quedi focusat
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            Color tintColor;
            Color textColor;

            switch (state)
            {
                case SelectionState.Normal:
                    tintColor = colors.normalColor;
                    textColor = colors.pressedColor;
                    break;
                case SelectionState.Highlighted:
                    tintColor = colors.highlightedColor;
                    textColor = colors.pressedColor;
                    break;
                case SelectionState.Pressed:
                    tintColor = colors.pressedColor;
                    textColor = colors.normalColor;
                    break;
                case SelectionState.Selected:
                    tintColor = colors.selectedColor;
                    textColor = colors.pressedColor;
                    break;
                case SelectionState.Disabled:
                    tintColor = colors.disabledColor;
                    textColor = colors.pressedColor;
                    break;
                default:
                    tintColor = Color.black;
                    textColor = Color.white;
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
                        // Needs a child named "bg" on the parent; without it this throws.
                        targetGraphic.transform.parent.Find("bg").GetComponent<Image>().color = textColor;
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
            }
        }
    }
}
