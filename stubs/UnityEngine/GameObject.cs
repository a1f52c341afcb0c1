// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object of the scene: a Transform (or RectTransform) first, then its other components.
    /// </summary>
    public sealed class GameObject : Object
    {
        // Components in the order they were added; [0] is the transform.
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        internal bool m_ActiveSelf = true;
        private string m_Tag = "Untagged";

        /// <summary>
        /// A root object; passing typeof(RectTransform) gives it a RectTransform.
        /// </summary>
        public GameObject(string _name, params Type[] _components)
        {
            name = _name;
            bool rect = Array.IndexOf(_components, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            Engine.AddRoot(this);
            foreach (Type type in _components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        // For the cloner: no transform, not registered yet.
        internal GameObject(bool _bare)
        {
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag
        {
            get { return m_Tag; }
            set { m_Tag = value; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public bool CompareTag(string _tag)
        {
            return m_Tag == _tag;
        }

        /// <summary>
        /// Awake/OnEnable or OnDisable run for every object whose activeInHierarchy changes.
        /// </summary>
        public void SetActive(bool _value)
        {
            if (m_ActiveSelf == _value || destroyed)
            {
                return;
            }
            List<GameObject> before = Engine.ActiveObjects(this);
            m_ActiveSelf = _value;
            Engine.UpdateActivation(this, before);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type _type)
        {
            if (_type == typeof(RectTransform) || _type == typeof(Transform))
            {
                // A RectTransform takes the plain Transform's place, as in Unity.
                if (_type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    transform.ReplaceWith(new RectTransform());
                }
                return transform;
            }
            Component component = (Component)Activator.CreateInstance(_type, true);
            Attach(component);
            if (activeInHierarchy)
            {
                Engine.Awaken(component);
            }
            return component;
        }

        internal void Attach(Component _component)
        {
            _component.m_GameObject = this;
            if (_component is Transform && components.Count > 0)
            {
                components[0] = _component;
            }
            else
            {
                components.Add(_component);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            Collect(found, false, true);
            return found.ToArray();
        }

        /// <summary>
        /// Self first (even when inactive), then the children depth-first in sibling order; inactive
        /// children only when asked.
        /// </summary>
        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(_includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, _includeInactive, false);
            return found.ToArray();
        }

        /// <summary>
        /// Self, then each parent up to the root; only active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        // The object itself is always searched, as in Unity; its children only when active or asked.
        private void Collect<T>(List<T> _found, bool _includeInactive, bool _selfOnly)
        {
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    _found.Add(match);
                }
            }
            if (_selfOnly)
            {
                return;
            }
            foreach (Transform child in transform.children)
            {
                if (_includeInactive || child.gameObject.activeInHierarchy)
                {
                    child.gameObject.Collect(_found, _includeInactive, false);
                }
            }
        }

        /// <summary>
        /// The first active object with that name, in hierarchy order.
        /// </summary>
        public static GameObject Find(string _name)
        {
            foreach (GameObject root in Engine.Roots())
            {
                GameObject found = FindIn(root, _name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindIn(GameObject _go, string _name)
        {
            if (!_go.activeInHierarchy)
            {
                return null;
            }
            if (_go.name == _name)
            {
                return _go;
            }
            foreach (Transform child in _go.transform.children)
            {
                GameObject found = FindIn(child.gameObject, _name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
