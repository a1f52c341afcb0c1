// Stand-in for the Unity engine (UnityEngine): plain, runs the app's code; not the real engine.

namespace UnityEngine
{
    /// <summary>
    /// A 2D graphic asset; the app only keeps references to sprites set in the inspector.
    /// </summary>
    public sealed class Sprite : Object
    {
    }
}
