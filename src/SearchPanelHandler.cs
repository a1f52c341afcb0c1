/*
 * Toggles a scroll view's top offset between 0 and minus this bar's height. When open, the scroll
 * view's top edge sits below the bar; when closed, it reaches back up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SearchPanelHandler : MonoBehaviour
{
    public GameObject scrollView;
    private bool isOpen;
    private float barHeight;

    IEnumerator Start()
    {
        // The bar's height is read after one frame so layout has set it; a toggle before then uses
        // 0.
        yield return null;

        isOpen = false;
        barHeight = GetComponent<RectTransform>().rect.height;
    }

    public void OpenCloseSearchPanel()
    {
        if (isOpen)
        {
            // Only the top offset changes, and offsetMax.x is kept.
            scrollView.GetComponent<RectTransform>().offsetMax = new Vector2(scrollView.GetComponent<RectTransform>().offsetMax.x, 0);
            isOpen = false;
        }
        else
        {
            scrollView.GetComponent<RectTransform>().offsetMax = new Vector2(scrollView.GetComponent<RectTransform>().offsetMax.x, -barHeight);
            isOpen = true;
        }
    }
}
