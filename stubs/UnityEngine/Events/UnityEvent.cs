// Stand-in for the Unity engine (UnityEngine.Events): plain, runs the app's code; not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Holds the listeners of an event. They are a serialized field, so Instantiate copies them and
    /// re-points the ones whose target lies inside the cloned hierarchy, as the inspector's calls are.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<Delegate> m_Calls = new List<Delegate>();

        protected void AddCall(Delegate _call)
        {
            if (_call != null)
            {
                m_Calls.Add(_call);
            }
        }

        protected void RemoveCall(Delegate _call)
        {
            m_Calls.RemoveAll(c => c.Equals(_call));
        }

        /// <summary>
        /// The listeners as they are when Invoke starts; ones added meanwhile wait for the next Invoke.
        /// </summary>
        protected Delegate[] PrepareInvoke()
        {
            return m_Calls.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction _call)
        {
            AddCall(_call);
        }

        public void Invoke()
        {
            foreach (Delegate _call in PrepareInvoke())
            {
                ((UnityAction)_call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> _call)
        {
            AddCall(_call);
        }

        public void RemoveListener(UnityAction<T0> _call)
        {
            RemoveCall(_call);
        }

        public void Invoke(T0 _arg0)
        {
            foreach (Delegate _call in PrepareInvoke())
            {
                ((UnityAction<T0>)_call)(_arg0);
            }
        }
    }
}
