/*
 * Button whose state transition tints its target graphic and the first TextMeshProUGUI under that
 * graphic's parent. Both take the ColorBlock colour for the new state, applied at once without
 * fading.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UIButton : Button
{
	protected override void Start()
	{
	}

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		Color color;
		switch (state)
		{
			case SelectionState.Disabled:
				color = colors.disabledColor;
				break;
			case SelectionState.Highlighted:
				color = colors.highlightedColor;
				break;
			case SelectionState.Normal:
				color = colors.normalColor;
				break;
			case SelectionState.Pressed:
				color = colors.pressedColor;
				break;
			case SelectionState.Selected:
				color = colors.selectedColor;
				break;
			default:
				color = Color.black;
				break;
		}
		if (gameObject.activeInHierarchy)
		{
			switch (transition)
			{
				case Transition.ColorTint:
					targetGraphic.color = color;
					targetGraphic.transform.parent.GetComponentInChildren<TextMeshProUGUI>().color = color;
					return;

				default:
					// While the object is active, any transition mode other than ColorTint throws.
					throw new NotSupportedException();
			}
		}
	}
}
