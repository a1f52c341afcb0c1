// Stand-in for the Outline Effect plug-in (cakeslice): a camera component that is switched on and
// off; no outline is drawn.
using UnityEngine;

namespace cakeslice
{
    public class OutlineEffect : MonoBehaviour
    {
    }
}
