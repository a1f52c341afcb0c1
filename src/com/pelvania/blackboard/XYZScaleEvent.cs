/*
 * Concrete UnityEvent subclass that passes one float to its listeners.
 */
using UnityEngine;
using UnityEngine.Events;

namespace com.pelvania.blackboard
{
	public class XYZScaleEvent : UnityEvent<float> {}
}
