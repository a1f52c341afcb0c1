/*
 * Declares UnityEvent types that pass a GameObject and an int to their listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class ElementLoadEvent : UnityEvent<GameObject> { }

public class ElementFailEvent : UnityEvent<int> { }
