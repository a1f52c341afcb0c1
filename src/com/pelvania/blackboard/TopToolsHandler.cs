using UnityEngine;
using UnityEngine.UI;

using com.pelvania.common.utils;

namespace com.pelvania.blackboard
{
    /// @class TopToolsHandler
    /// Shows editor panel

	public class TopToolsHandler : MonoBehaviour
	{
        public Button previewAR, previewVR, save, deleteAll, settings;

		/// @fn void ResetButtons()
		/// Disables preview, save and delete all buttons

        public void ResetButtons()
		{
            previewAR.interactable = false;
            previewVR.interactable = false;
            save.interactable = false;
            deleteAll.interactable = false;
		}
		
		/// @fn void ShowDelete()
		/// Enables delete all button
		
		public void ShowDelete()
		{
			deleteAll.interactable = true;
		}

        public void ShowAll()
        {
            previewAR.interactable = true;
            previewVR.interactable = true;
            // Guests can preview but never save.
            if(!Utils.guest)
                save.interactable = true;
        }

        public void HideAll()
        {
            previewAR.interactable = false;
            previewVR.interactable = false;
            save.interactable = false;
        }
    }
}
