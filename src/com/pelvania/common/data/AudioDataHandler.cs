using UnityEngine;

namespace com.pelvania.common.data
{
    /// <summary>
    /// Data of an audio element; its playback state is the element's AudioSource.
    /// </summary>
    public class AudioDataHandler : ElementDataHandler
    {
        public bool Loop
        {
            get { return GetComponent<AudioSource>().loop; }
        }
    }
}
