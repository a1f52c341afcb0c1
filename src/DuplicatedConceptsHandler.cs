/*
 * Maintains up to two rings of markers in which each marker's child ElementDataHandler components
 * point, by position, to the same-index components on the preceding marker, with the first marker
 * pointing to the last. Adding a marker, removing one and inserting an element each find the ring
 * with GetRepeatedList and rewire links with AssignNextElements, logging any exception rather than
 * throwing it. The lists are created in Awake, which must run before any public method is called.
 */
using com.pelvania.common.data;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DuplicatedConceptsHandler : MonoBehaviour
{
    /// <summary>
    /// A marker is looked up in the first list before the second, and an empty list is free to
    /// start a new ring.
    /// </summary>
    private List<GameObject> repeatedMarkers1;
    private List<GameObject> repeatedMarkers2;

    private void Awake()
    {
        repeatedMarkers1 = new List<GameObject>();
        repeatedMarkers2 = new List<GameObject>();
    }

    /// <summary>
    /// Uses the ring holding _previous, else the first empty list, else does nothing. An empty ring
    /// first takes _previous, and _marker always goes to the end of the list.
    /// </summary>
    public void AddDuplicatedMarker(GameObject _previous, GameObject _marker)
    {
        try
        {
            List<GameObject> repeatedMarkers = GetRepeatedList(_previous, true);

            if (repeatedMarkers == null)
                return;

            if (repeatedMarkers.Count == 0)
                repeatedMarkers.Add(_previous);

            repeatedMarkers.Add(_marker);

            // Links the new last marker to the one before it, then the first marker to the new
            // last. Example: adding C to [A, B] makes C's elements point to B's and A's point to
            // C's, while B's still point to A's.
            int previous = repeatedMarkers.Count - 2;
            int next = repeatedMarkers.Count - 1;
            AssignNextElements(repeatedMarkers, previous, next);

            previous = repeatedMarkers.Count - 1;
            next = 0;
            AssignNextElements(repeatedMarkers, previous, next);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    public void RemoveDuplicatedMarker(GameObject _marker)
    {
        try
        {
            List<GameObject> repeatedMarkers = GetRepeatedList(_marker, false);

            if (repeatedMarkers == null)
                return;

            // A ring of two dissolves: the survivor's links are cleared and the list is emptied,
            // so GetRepeatedList can hand it out for a new ring.
            if (repeatedMarkers.Count == 2)
            {
                repeatedMarkers.Remove(_marker);

                ElementDataHandler[] elements = repeatedMarkers[0].
                                                GetComponentsInChildren<ElementDataHandler>();

                foreach (ElementDataHandler el in elements)
                    el.NextElement = null;

                repeatedMarkers.RemoveAt(0);
            }
            else
            {
                int indexThis = repeatedMarkers.IndexOf(_marker);

                repeatedMarkers.Remove(_marker);

                // After removal, indexThis holds the marker that followed the removed one, or
                // wraps to 0 if the removed one was last. Example: removing B from [A, B, C, D]
                // leaves [A, C, D] with previous 0 and next 1, so C's elements now point to A's.
                int previous = indexThis == 0 ? repeatedMarkers.Count - 1 : indexThis - 1;
                int next = indexThis == repeatedMarkers.Count ? 0 : indexThis;

                AssignNextElements(repeatedMarkers, previous, next);
            }

            DebugLists();
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    public void AddElementToMarker(GameObject _marker, GameObject _element)
    {
        try
        {
            List<GameObject> repeatedMarkers = GetRepeatedList(_marker, false);

            if (repeatedMarkers == null)
                return;

            List<ElementDataHandler> elements = new List<ElementDataHandler>(repeatedMarkers
                                                [repeatedMarkers.IndexOf(_marker)].GetComponentsInChildren
                                                <ElementDataHandler>());

            // _element's position among its marker's children picks its counterparts on the
            // neighbouring markers; in a ring of two, both neighbours are the same marker.
            int elementInd = elements.IndexOf(_element.GetComponent<ElementDataHandler>());

            int thisMarker = repeatedMarkers.IndexOf(_marker);

            int previous = thisMarker == 0 ? repeatedMarkers.Count - 1 : thisMarker - 1;

            // Each of the two links is skipped when that neighbour has too few elements.
            if (repeatedMarkers[previous].GetComponentsInChildren<ElementDataHandler>() != null &&
                elementInd < repeatedMarkers[previous].GetComponentsInChildren<ElementDataHandler>().Length)
                _element.GetComponent<ElementDataHandler>().NextElement = repeatedMarkers[previous].
                                                                            GetComponentsInChildren<ElementDataHandler>()[elementInd].gameObject;

            int next = thisMarker == repeatedMarkers.Count - 1 ? 0 : thisMarker + 1;
            if (repeatedMarkers[next].GetComponentsInChildren<ElementDataHandler>() != null &&
                elementInd < repeatedMarkers[next].GetComponentsInChildren<ElementDataHandler>().Length)
                repeatedMarkers[next].GetComponentsInChildren<ElementDataHandler>()[elementInd].NextElement = _element;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    /// <summary>
    /// With _acceptNull, a marker in no list gets the first empty list; any other miss logs an
    /// error and returns null, which every caller treats as a no-op.
    /// </summary>
    private List<GameObject> GetRepeatedList(GameObject _marker, bool _acceptNull)
    {
        if (repeatedMarkers1.Contains(_marker))
            return repeatedMarkers1;

        if (repeatedMarkers2.Contains(_marker))
            return repeatedMarkers2;

        if (_acceptNull)
        {
            if (repeatedMarkers1.Count == 0)
                return repeatedMarkers1;

            if (repeatedMarkers2.Count == 0)
                return repeatedMarkers2;
        }

        Debug.LogError("Marker doesn't exist in any list!!!");

        return null;
    }

    /// <summary>
    /// Each element of the _next marker gets NextElement set to the same-index element of
    /// _previous. If _next has fewer elements, the loop throws partway, keeping the links already
    /// set, and the error is logged.
    /// </summary>
    private void AssignNextElements(List<GameObject> repeatedMarkers, int _previous, int _next)
    {
        try
        {
            ElementDataHandler[] previousElements = repeatedMarkers[_previous].
                                                    GetComponentsInChildren<ElementDataHandler>();

            ElementDataHandler[] nextElements = repeatedMarkers[_next].
                                                    GetComponentsInChildren<ElementDataHandler>();

            for (int i = 0; i < previousElements.Length; i++)
                nextElements[i].NextElement = previousElements[i].gameObject;
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    private void DebugLists()
    {
        Debug.Log("List1");
        foreach (GameObject item in repeatedMarkers1)
        {
            Debug.Log(item.name);
            foreach (ElementDataHandler el in item.GetComponentsInChildren<ElementDataHandler>())
                Debug.Log(el.gameObject.name + "  ||  " + el.NextElement);
        }

        Debug.Log("List2");
        foreach (GameObject item in repeatedMarkers2)
        {
            Debug.Log(item.name);
            foreach (ElementDataHandler el in item.GetComponentsInChildren<ElementDataHandler>())
                Debug.Log(el.gameObject.name + "  ||  " + el.NextElement);
        }
    }
}
