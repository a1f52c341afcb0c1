/*
 * Keeps a list of strings in step with a row of input fields under one parent. The first sibling
 * is skipped, and the last sibling is a blank entry field. CheckIfEmpty receives the edited field,
 * maps it to a list index through GetHashtagIndex, and then removes, appends or replaces an entry.
 * It raises onHashtagListUpdated with the same list each time. Filling the blank field appends its
 * text and clones the template to add a new blank field.
 */
using System.Collections.Generic;
using UnityEngine;

public class HashtagSVHandler : MonoBehaviour
{
    [System.Serializable]
    public class HashtagEvent : UnityEngine.Events.UnityEvent<List<string>> { };
    public HashtagEvent onHashtagListUpdated = new HashtagEvent();

    public GameObject hashtag;

    public List<string> HashtagList { get; set; }

    private void Awake()
    {
        HashtagList = new List<string>();
    }

    public void CheckIfEmpty(GameObject _selected)
    {
        string _text = _selected.GetComponentInChildren<TMPro.TMP_InputField>().text;
        // For children [first, a, b, blank], "a" maps to 0 and the blank field maps to 2, which
        // equals childCount - 2.
        int _hashIndex = GetHashtagIndex(_selected);

        if (_text == "")
        {
            if(_hashIndex < HashtagList.Count)
            {
                HashtagList.RemoveAt(_hashIndex);
                onHashtagListUpdated.Invoke(HashtagList);
            }
            
            // The trailing blank field is never destroyed, so there is always a field to type
            // into.
            if(_hashIndex != _selected.transform.parent.childCount - 2)
            {
                Destroy(_selected);
            }
        }
        else
        {
            // A filled trailing field becomes a real entry, so its text is appended rather than
            // written at an index.
            if (_hashIndex == _selected.transform.parent.childCount - 2)
            {
                HashtagList.Add(_text);
                onHashtagListUpdated.Invoke(HashtagList);
                CreateNewHashtag();
            }
            else
            {
                HashtagList[_hashIndex] = _text;
                onHashtagListUpdated.Invoke(HashtagList);
            }
        }
    }

    public void CreateNewHashtag()
    {
        GameObject _hashtag = Instantiate(hashtag);
        _hashtag.SetActive(true);
        // SetParent makes the clone the last sibling, so it becomes the new trailing blank field;
        // false keeps its local layout values.
        _hashtag.transform.SetParent(hashtag.transform.parent, false);
    }

    private int GetHashtagIndex(GameObject _selected)
    {
        // Starting at -1 makes the first sibling map to -1 and shifts every later sibling down by
        // one.
        int i = -1;

        foreach (Transform _child in _selected.transform.parent)
        {
            if(_child.gameObject == _selected)
            {
                return i;
            }
            i++;
        }

        // A field that is not a child of its own parent cannot occur, so this is only reached when
        // the loop finds nothing.
        return -1;
    }

    private void OnDestroy()
    {
        onHashtagListUpdated.RemoveAllListeners();
    }
}
