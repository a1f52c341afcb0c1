/*
 * While switched on through SwitchButton, watches each left mouse press. If the press leaves some
 * other UI object selected that is neither this object nor a direct child of myPanel, it fires
 * this object's Button onClick.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HideMeOnClick : MonoBehaviour
{
    public GameObject myPanel;
    private bool imActive;
    private List<GameObject> panelChildren;

    void Start()
    {
        panelChildren = new List<GameObject>();

        // Only direct children present at Start are collected, so deeper descendants and later
        // additions count as outside the panel.
        foreach (Transform _child in myPanel.transform)
        {
            panelChildren.Add(_child.gameObject);
        }

    }

    void Update()
    {
        if (imActive && Input.GetMouseButtonDown(0))
        {
            // A press that selects nothing is ignored, as is a press on this object itself.
            if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != this.gameObject)
            {
                if (!panelChildren.Contains(EventSystem.current.currentSelectedGameObject))
                {
                    GetComponent<Button>().onClick.Invoke();
                }
            }
        }      
    }

    public void SwitchButton()
    {
        imActive = !imActive;
    }
}
