/*
 * Concrete UnityEvent subclass that passes one Vector3 to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

namespace com.pelvania.blackboard
{
	public class XYZMoveRotEvent : UnityEvent<Vector3> {}
}
