/*
 * Builds what the UI tests share through using static: named objects that carry a RectTransform
 * from creation, optionally parented and inactive, an EventSystem, and pointer event data tied to
 * the current one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tests.Common
{
    // The host's part for UI tests: scene objects with a RectTransform, and pointer events.
    internal static class UiScene
    {
        internal static GameObject Make(string _name, GameObject _parent = null, bool _active = true)
        {
            GameObject go = new GameObject(_name, typeof(RectTransform));
            go.SetActive(_active);
            if (_parent != null)
            {
                // SetParent with worldPositionStays false keeps the new object's local values as
                // created.
                go.transform.SetParent(_parent.transform, false);
            }
            return go;
        }

        internal static EventSystem MakeEventSystem()
        {
            return new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        internal static PointerEventData Pointer()
        {
            return new PointerEventData(EventSystem.current);
        }
    }
}
