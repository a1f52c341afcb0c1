// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A camera: nothing is rendered; it gives Camera.main and screen rays.
    /// </summary>
    public class Camera : Behaviour
    {
        // Vertical field of view in degrees, Unity's default.
        private const float FieldOfView = 60f;

        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>
        /// The first enabled camera tagged "MainCamera" on an active object, in hierarchy order.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject root in Engine.Roots())
                {
                    foreach (Camera camera in root.GetComponentsInChildren<Camera>())
                    {
                        if (camera.isActiveAndEnabled && camera.gameObject.CompareTag("MainCamera"))
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The perspective ray from the camera through a screen point (pixels, origin bottom left).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 _position)
        {
            float tan = (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2f);
            float aspect = (float)Screen.width / Screen.height;
            Vector3 local = new Vector3((2f * _position.x / Screen.width - 1f) * tan * aspect, (2f * _position.y / Screen.height - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    /// <summary>
    /// Nothing is rendered, so a capture is a blank texture of the screen's size.
    /// </summary>
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture()
        {
            return new Texture2D(Screen.width, Screen.height);
        }
    }

    /// <summary>
    /// The root of a UI; nothing is drawn. A root Canvas' RectTransform has the screen size.
    /// </summary>
    public class Canvas : Behaviour
    {
    }

    /// <summary>
    /// Alpha and interaction switches of a UI group, kept as state.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private bool m_BlocksRaycasts = true;
        [SerializeField]
        private bool m_IgnoreParentGroups;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }
    }

    /// <summary>
    /// Plays nothing aloud; keeps its state. A clip that is not looped stops at its end (game time).
    /// </summary>
    public class AudioSource : Behaviour
    {
        [SerializeField]
        private AudioClip m_Clip;
        [SerializeField]
        private bool m_Loop;
        private bool m_Playing;
        private double m_StartTime;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool isPlaying
        {
            get
            {
                if (m_Playing && !m_Loop && m_Clip != null && Engine.time - m_StartTime >= m_Clip.length)
                {
                    m_Playing = false;
                }
                return m_Playing && isActiveAndEnabled;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartTime = Engine.time;
        }

        public void Stop()
        {
            m_Playing = false;
        }
    }
}
