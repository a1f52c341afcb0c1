/*
 * On start, makes settingsButton the EventSystem's selected object, so keyboard navigation begins
 * there.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.pelvania.settings
{
    public class SViewHandler : ViewHandler
    {
        public GameObject settingsButton;

        private void Start()
        {
            EventSystem.current.SetSelectedGameObject(settingsButton);
        }
    }
}
