using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Moves keyboard focus through uiElements; next holds the index after the focused element.
/// </summary>
public class UINavigation : MonoBehaviour
{
	public List<GameObject> uiElements;
	private EventSystem system;
	private int next;


	private void Awake()
	{
		system = EventSystem.current;
	}

	private void OnEnable()
	{
		next = 0;
		SelectNext();
	}

	private void Update()
	{
		// Clicking a listed element resyncs next, so Tab continues from it.
		if (Input.GetMouseButtonDown(0) && EventSystem.current.IsPointerOverGameObject() && uiElements.Contains(EventSystem.current.currentSelectedGameObject))
			next = uiElements.IndexOf(EventSystem.current.currentSelectedGameObject) + 1;

		if (Input.GetKeyDown(KeyCode.Tab))
		{
			SelectNext();
		}
		else if (Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			// Enter clicks the focused element if it is an interactable button; otherwise it tries
			// the following one and moves focus past it.
			Button b = uiElements[next-1].GetComponent<Button>();
			if (b != null && b.interactable)
			{
				b.onClick.Invoke();
				SelectNext();
			}
			else
			{
				if (uiElements.Count > next)
				{
					b = uiElements[next].GetComponent<Button>();
					if (b != null && b.interactable)
					{
						b.onClick.Invoke();
						next++;
						SelectNext();
					}
				}
			}
		}
	}

	/// <summary>
	/// Skips inactive elements and wraps past the end: with 3 elements and next 3, the first
	/// active element from 0 is selected. Input fields are also clicked and activated so typing
	/// starts at once.
	/// </summary>
	private void SelectNext()
	{
		while (next < uiElements.Count && !uiElements[next].activeInHierarchy)
			next++;

		// After wrapping, inactive elements at the start are skipped too.
		if (next >= uiElements.Count)
		{
			next = 0;
			while (next < uiElements.Count - 1 && !uiElements[next].activeInHierarchy)
				next++;
		}

		system.SetSelectedGameObject(uiElements[next], new BaseEventData(system));

		TMP_InputField i = uiElements[next].GetComponent<TMP_InputField>();
		if (i != null)
		{
			i.OnPointerClick(new PointerEventData(system));
			i.Select();
			i.ActivateInputField();
		}

		next++;
	}
}
