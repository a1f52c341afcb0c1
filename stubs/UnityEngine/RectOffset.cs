// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Padding of a layout group, in pixels; a class, so padding.left = x changes the group's own.
    /// </summary>
    [Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
    }

    /// <summary>
    /// Where a layout group places its children.
    /// </summary>
    public enum TextAnchor
    {
        UpperLeft,
        MiddleLeft
    }
}
