// Stand-in for the Unity engine (TMPro, the TextMeshPro package): plain, runs the app's code; not the real engine.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A text field. The host types by setting text (onValueChanged) and ends the edit by moving
    /// the selection away or calling DeactivateInputField (onEndEdit); no keyboard is read.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField]
        protected string m_Text = string.Empty;
        [SerializeField]
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField]
        private SubmitEvent m_OnEndEdit = new SubmitEvent();

        private bool m_AllowInput;

        /// <summary>
        /// Setting a different text (null counts as empty) raises onValueChanged.
        /// </summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                if (value == null)
                {
                    value = string.Empty;
                }
                if (m_Text == value)
                {
                    return;
                }
                m_Text = value;
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        /// <summary>
        /// True while the field takes typing.
        /// </summary>
        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        /// <summary>
        /// Starts editing: the field becomes the selected object and takes typing.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_AllowInput || !IsActive() || !IsInteractable() || EventSystem.current == null)
            {
                return;
            }
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            m_AllowInput = true;
        }

        /// <summary>
        /// Ends editing and raises onEndEdit with the text.
        /// </summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            ActivateInputField();
        }

        protected override void OnDisable()
        {
            m_AllowInput = false;
            base.OnDisable();
        }
    }
}
