using UnityEngine;
using UnityEngine.Video;

namespace com.pelvania.common.data
{
    /// <summary>
    /// Data of a video element; its playback state is the element's VideoPlayer.
    /// </summary>
    public class VideoDataHandler : ElementDataHandler
    {
        public bool Loop
        {
            get { return GetComponent<VideoPlayer>().isLooping; }
        }
    }
}
