// Stand-in for the Unity engine (TMPro, the TextMeshPro package): plain, runs the app's code; not the real engine.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A text field. The host types by setting text and ends the edit by moving the selection
    /// away or calling DeactivateInputField; no keyboard is read.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        private bool m_AllowInput;

        /// <summary>
        /// Null counts as empty.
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
                m_Text = value;
            }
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
        /// Ends editing.
        /// </summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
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
