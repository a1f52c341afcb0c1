// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and is false.
    /// </summary>
    public class Object
    {
        private string m_Name = "";

        // Set once the object is destroyed (at the end of the frame, or at once).
        internal bool destroyed;

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public static bool operator ==(Object _a, Object _b)
        {
            bool aNull = _a is null || _a.destroyed;
            bool bNull = _b is null || _b.destroyed;
            if (_a is null || _b is null)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b)
        {
            return !(_a == _b);
        }

        public static implicit operator bool(Object _object)
        {
            return !(_object is null) && !_object.destroyed;
        }

        public override bool Equals(object _other)
        {
            return (_other == null || _other is Object) && this == (Object)_other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        /// <summary>
        /// Destroys the object at the end of the frame, or after _t seconds.
        /// </summary>
        public static void Destroy(Object _object, float _t = 0f)
        {
            if (_object)
            {
                Engine.ScheduleDestroy(_object, Time.time + _t);
            }
        }

        public static void DestroyImmediate(Object _object)
        {
            if (_object)
            {
                Engine.DestroyNow(_object);
            }
        }

        /// <summary>
        /// The root object (of a GameObject or component) survives SceneManager.LoadScene.
        /// </summary>
        public static void DontDestroyOnLoad(Object _target)
        {
            GameObject go = _target as GameObject ?? (_target as Component)?.gameObject;
            if (go)
            {
                go.dontDestroyOnLoad = true;
            }
        }

        /// <summary>
        /// Clones the object; a GameObject or component is cloned with its whole hierarchy.
        /// </summary>
        public static T Instantiate<T>(T _original) where T : Object
        {
            return (T)Cloner.Clone(_original, null);
        }

        /// <summary>
        /// The first component of type T on an active object, in hierarchy order.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject root in Engine.Roots())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                T found = root.GetComponentInChildren<T>(false);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // A shallow copy, for Objects that are not part of a hierarchy (textures, clips).
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            return copy;
        }
    }

    /// <summary>
    /// A data object that lives outside any hierarchy.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }
}
