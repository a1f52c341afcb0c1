// Stand-in for the app's AR/VR scene part (the device camera and the EasyAR session): plain; no
// camera is rebuilt. Showing the camera switches the session object on, a reset switches it off.
using UnityEngine;

namespace com.pelvania.arvr
{
    public class ARVRSceneHandler : MonoBehaviour
    {
        public GameObject easyARHandler;

        /// <summary>
        /// Opens the camera so that a picture can be taken.
        /// </summary>
        public void ShowCameraForPictureOnBB()
        {
            easyARHandler.SetActive(true);
        }

        /// <summary>
        /// Closes the camera.
        /// </summary>
        public void ResetARScene()
        {
            easyARHandler.SetActive(false);
        }
    }
}
