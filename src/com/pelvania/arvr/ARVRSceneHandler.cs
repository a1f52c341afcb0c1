using UnityEngine;

namespace com.pelvania.arvr
{
    /// <summary>
    /// The AR/VR scene part: the device camera runs in easyARHandler, the object with the
    /// ARSession; showing the camera switches it on, a reset switches it off.
    /// </summary>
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
