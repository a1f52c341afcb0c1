/*
 * Button variant that picks three colours from its ColorBlock for each selection state: one for
 * the target graphic, one for the first child of the graphic's parent, and one for the text under
 * that parent. It also shows that first child only when the button is pressed or selected. Buttons
 * flagged homeButton skip all of this.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UICircleButton : Button
{
	public bool homeButton;

	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		// A home button keeps its current look, because neither the colours nor the child's
		// visibility change.
		if (homeButton)
			return;

		Color color;
		Color color2;
		Color textColor;

		switch (state)
		{
			case SelectionState.Disabled:
				color = colors.disabledColor;
				color2 = colors.selectedColor;
				textColor = colors.disabledColor;
				targetGraphic.transform.parent.GetChild(0).gameObject.SetActive(false);
				break;
			case SelectionState.Highlighted:
				color = colors.highlightedColor;
				color2 = colors.selectedColor;
				textColor = colors.highlightedColor;
				targetGraphic.transform.parent.GetChild(0).gameObject.SetActive(false);
				break;
			case SelectionState.Normal:
				color = colors.normalColor;
				color2 = colors.selectedColor;
				textColor = colors.normalColor;
				targetGraphic.transform.parent.GetChild(0).gameObject.SetActive(false);
				break;
			case SelectionState.Pressed:
				color = colors.pressedColor;
				color2 = colors.highlightedColor;
				textColor = colors.highlightedColor;
				// Pressed and Selected swap roles: the child takes the highlighted colour, and the
				// text follows it instead of the main colour.
				targetGraphic.transform.parent.GetChild(0).gameObject.SetActive(true);
				break;
			case SelectionState.Selected:
				color = colors.selectedColor;
				color2 = colors.highlightedColor;
				textColor = colors.highlightedColor;
				targetGraphic.transform.parent.GetChild(0).gameObject.SetActive(true);
				break;
			default:
				color = Color.black;
				color2 = Color.black;
				textColor = Color.black;
				break;
		}
		// Colours are applied only while the object is active, but the child's visibility above is
		// set either way.
		if (gameObject.activeInHierarchy)
		{
			switch (transition)
			{
				case Transition.ColorTint:
					targetGraphic.color = color;
					targetGraphic.transform.parent.GetChild(0).GetComponent<Image>().color = color2;
					targetGraphic.transform.parent.GetComponentInChildren<TextMeshProUGUI>().color = textColor;
					return;

				default:
					throw new NotSupportedException();
			}
		}
	}
}
