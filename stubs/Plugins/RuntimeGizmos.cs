// Stand-in for the runtime transform gizmo plug-in (the app's fork, PascalCase IsTransforming): no
// handles are drawn; IsTransforming is the state the host sets while the user drags a handle.
using UnityEngine;

namespace RuntimeGizmos
{
    public class TransformGizmo : MonoBehaviour
    {
        public bool IsTransforming { get; set; }
    }
}
