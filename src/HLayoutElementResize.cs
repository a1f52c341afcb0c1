/*
 * Waits one frame so the parent's layout has a size, then sets this element's width to the
 * fraction xMax - xMin of the parent's width. It can subtract the parent HorizontalLayoutGroup's
 * spacing and left and right padding. When onlyChild is false, each of those amounts is split
 * evenly across the parent's children. The height delta is always set to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HLayoutElementResize : MonoBehaviour
{
    public float xMin;
    public float xMax;

    public bool onlyChild = true;
    public bool removeSpacing;
    public bool removeLeft;
    public bool removeRight;

    IEnumerator Start()
    {
        // Without this wait the parent rect can still read as zero or stale on the first frame.
        yield return null;

        // For example, xMin 0.25 and xMax 0.75 give 0.5, so an 800 wide parent yields 400 before
        // any subtraction.
        float _diff = xMax - xMin;
        float _width = transform.parent.GetComponent<RectTransform>().rect.width * _diff;

        if (onlyChild)
        {
            if (removeSpacing)
            {
                _width -= transform.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().spacing;
            }
            if (removeLeft)
            {
                _width -= transform.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().padding.left;
            }
            if (removeRight)
            {
                _width -= transform.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().padding.right;
            }
        }
        else
        {
            if (removeSpacing)
            {
                // Spacing is already a float, so with spacing 12 and 3 children this removes 4.
                _width -= (transform.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().spacing / transform.parent.childCount);
            }
            if (removeLeft)
            {
                // padding.left is an int, so the share is taken in floats, e.g. 10 / 3 removes 3.33.
                _width -= (transform.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().padding.left / (float)transform.parent.childCount);
            }
            if (removeRight)
            {
                _width -= (transform.GetComponentInParent<UnityEngine.UI.HorizontalLayoutGroup>().padding.right / (float)transform.parent.childCount);
            }
        }

        // The x part of sizeDelta is the width only when the anchors are not stretched
        // horizontally, and 0 leaves the height equal to the anchored span.
        transform.GetComponent<RectTransform>().sizeDelta = new Vector2(_width, 0);
    }
}
