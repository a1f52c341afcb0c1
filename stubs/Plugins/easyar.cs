// Stand-in for the EasyAR Sense plug-in (easyar.ARSession): plain; the camera/AR device is not
// rebuilt, the session only keeps the settings the app gives it.
using UnityEngine;

namespace easyar
{
    public class ARSession : MonoBehaviour
    {
        /// <summary>
        /// How the front camera's image is mirrored: not at all, or around the tracked target.
        /// </summary>
        public enum ARHorizontalFlipMode
        {
            None,
            Target
        }

        public ARHorizontalFlipMode HorizontalFlipFront = ARHorizontalFlipMode.Target;
    }
}
