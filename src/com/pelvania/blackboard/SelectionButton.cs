/*
 * A Button whose state changes recolour three graphics at once: the target graphic, the first
 * TextMeshPro text under its parent, and the parent's own Image. It reads the colour for the state
 * from its ColorBlock, so ButtonsHandler's colour swaps show up the next time the state changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace com.pelvania.blackboard
{
	public class SelectionButton : Button
	{
        // sobrecargem la funció intern base perquè quan estigui seleccionat canviï de color però no quedi focusat
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            Color tintColor;

            // Any state not listed falls back to black.
            switch (state)
            {
                case SelectionState.Normal:
                    tintColor = colors.normalColor;
                    break;
                case SelectionState.Highlighted:
                    tintColor = colors.highlightedColor;
                    break;
                case SelectionState.Pressed:
                    tintColor = colors.pressedColor;
                    break;
                case SelectionState.Selected:
                    tintColor = colors.selectedColor;
                    break;
                case SelectionState.Disabled:
                    tintColor = colors.disabledColor;
                    break;
                default:
                    tintColor = Color.black;
                    break;
            }

            // Inactive buttons are skipped, and their colours are left unchanged.
            if (gameObject.activeInHierarchy)
            {
                switch (transition)
                {
                    // The colours are set directly, so the instant flag has no effect. Only
                    // ColorTint is handled, and any other transition mode throws
                    // NotSupportedException.
                    case Transition.ColorTint:
                        targetGraphic.color = tintColor;
                        targetGraphic.transform.parent.GetComponentInChildren<TextMeshProUGUI>().color = tintColor;
                        targetGraphic.transform.parent.GetComponent<Image>().color = tintColor;
                        break;
                    default:
                        throw new System.NotSupportedException();
                }
            }
        }
    }
}
