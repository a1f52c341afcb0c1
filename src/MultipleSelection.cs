/*
 * Switches a list between single and multiple selection. ShowCheckBoxes reveals every toggle under
 * a container three first-children deep and ticks the toggle in the pressed item. HideCheckBoxes
 * hides all of them and clears them. In multiple mode, a plain click clears the EventSystem
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MultipleSelection : MonoBehaviour
{
    private Transform myTransform;
    private bool isMultiple;

    void Start()
    {
        isMultiple = false;
        // Each of the three levels needs at least one child, or GetChild throws.
        myTransform = transform.GetChild(0).GetChild(0).GetChild(0);
    }

    public void OnSimpleClick(Button _button)
    {
        if (isMultiple)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public void ShowCheckBoxes(Button _button)
    {
        EventSystem.current.SetSelectedGameObject(null);

        // Once multiple mode is on, a repeated call only clears the selection and does not tick
        // another item.
        if (isMultiple)
        {
            return;
        }
        

        // Passing true includes toggles on inactive objects, and each toggle's object must carry a
        // CanvasGroup.
        foreach (Toggle _child in myTransform.GetComponentsInChildren<Toggle>(true))
        {
            _child.GetComponent<CanvasGroup>().alpha = 1;
        }

        _button.GetComponentInChildren<Toggle>().isOn = true;

        isMultiple = true;
    }

    public void HideCheckBoxes()
    {
        foreach(Toggle _child in myTransform.GetComponentsInChildren<Toggle>(true))
        {
            _child.GetComponent<CanvasGroup>().alpha = 0;
            // Toggles are cleared as well as hidden, so the next multiple selection starts empty.
            _child.isOn = false;
        }

        isMultiple = false;
    }

    
}
