/*
 * Disables the edit and delete buttons when a mouse press occurs while the selected UI object is
 * something other than a scene thumbnail (tag "SceneThumb") or either of those two buttons.
 */
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.pelvania.projects
{
    public class ScenesUIHandler : MonoBehaviour
    {
        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && EventSystem.current.currentSelectedGameObject != null && !EventSystem.current.currentSelectedGameObject.CompareTag("SceneThumb")
                && EventSystem.current.currentSelectedGameObject != edit.gameObject && EventSystem.current.currentSelectedGameObject != delete.gameObject)
            {
                edit.interactable = false;
                delete.interactable = false;
            }
        }

        public Button edit;
        public Button delete;
    }
}
