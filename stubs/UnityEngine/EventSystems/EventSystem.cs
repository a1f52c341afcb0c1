// Stand-in for the Unity engine (UnityEngine.EventSystems): plain, runs the app's code; not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }


    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    /// <summary>
    /// Unlike Unity's BaseEventData, which also has the current input module, the selected object
    /// and a used flag with Use(), this stub only keeps its event system.
    /// </summary>
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }
    }

    /// <summary>
    /// Unity's PointerEventData carries the pointer's position, button and pressed or entered
    /// objects, among others; this stub carries none of them.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    /// <summary>
    /// Base of the UI components: the messages they override.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    /// <summary>
    /// Keeps the selected object and hands select/deselect to its handlers. The pointer itself is the
    /// host's: IsPointerOverGameObject reads Host.PointerOverUI.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        static EventSystem()
        {
            Host.OnReset += () => s_Systems.Clear();
        }

        /// <summary>
        /// The first enabled event system.
        /// </summary>
        public static EventSystem current
        {
            get { return s_Systems.Count > 0 ? s_Systems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Systems.Contains(this))
            {
                s_Systems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        public bool IsPointerOverGameObject()
        {
            return Host.PointerOverUI;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_DummyData == null)
            {
                m_DummyData = new BaseEventData(this);
            }
            SetSelectedGameObject(selected, m_DummyData);
        }

        /// <summary>
        /// Deselects the old object and selects the new one; a call made while selecting is refused.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(pointer));
                m_CurrentSelected = selected;
                Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        /// <summary>
        /// Calls the handlers of an active object's enabled components, in component order.
        /// </summary>
        private static void Execute<T>(GameObject _target, Action<T> _call) where T : IEventSystemHandler
        {
            if (_target == null || !_target.activeInHierarchy)
            {
                return;
            }
            foreach (Component _component in _target.GetComponents<Component>())
            {
                if (_component is T _handler && (!(_component is Behaviour _behaviour) || _behaviour.isActiveAndEnabled))
                {
                    // Unity's ExecuteEvents catches and logs a handler's exception, then goes on
                    // to the next handler; here the exception leaves Execute and
                    // SetSelectedGameObject at once, after the finally clears the guard.
                    _call(_handler);
                }
            }
        }
    }
}
