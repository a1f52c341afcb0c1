// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject; its name is the GameObject's.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject.transform; }
        }

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool _includeInactive = false)
        {
            return m_GameObject.GetComponentInChildren<T>(_includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool _includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(_includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }
    }

    /// <summary>
    /// A component that can be switched on and off; OnEnable/OnDisable follow enabled while the
    /// GameObject is active in the hierarchy.
    /// </summary>
    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        // Whether OnEnable was called last (not OnDisable).
        internal bool isLive;
        internal bool awoken;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject != null && m_GameObject.activeInHierarchy && awoken)
                {
                    Engine.SetLive(this, value);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && isLive && !destroyed; }
        }
    }

    /// <summary>
    /// Base of the scripts: messages (Awake, Start, Update ...) are found by name, coroutines and
    /// Invoke run on the host's frame loop.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            return Engine.StartCoroutine(this, _routine);
        }

        public void StopCoroutine(IEnumerator _routine)
        {
            Engine.StopCoroutines(this, _routine);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, null);
        }

        /// <summary>
        /// Calls the method of that name after _time seconds.
        /// </summary>
        public void Invoke(string _methodName, float _time)
        {
            Engine.AddInvoke(this, _methodName, _time);
        }

        public void CancelInvoke(string _methodName)
        {
            Engine.CancelInvoke(this, _methodName);
        }
    }
}
