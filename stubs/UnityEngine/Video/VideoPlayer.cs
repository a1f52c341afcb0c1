// Stand-in for the Unity engine (UnityEngine.Video): plain, runs the app's code; not the real engine.
namespace UnityEngine.Video
{
    /// <summary>
    /// Keeps the player's state; no video is decoded or shown.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public string url;
        public bool isLooping;

        private bool m_IsPlaying;

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        public void Play()
        {
            m_IsPlaying = true;
        }
    }
}
