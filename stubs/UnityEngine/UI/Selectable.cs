// Stand-in for the Unity engine (UnityEngine.UI): plain, runs the app's code; not the real engine.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Only the five colours are kept here, while Unity's ColorBlock also has a colour multiplier
    /// and a fade duration.
    /// </summary>
    [Serializable]
    public struct ColorBlock
    {
        [SerializeField]
        private Color m_NormalColor;
        [SerializeField]
        private Color m_HighlightedColor;
        [SerializeField]
        private Color m_PressedColor;
        [SerializeField]
        private Color m_SelectedColor;
        [SerializeField]
        private Color m_DisabledColor;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }

        public Color pressedColor
        {
            get { return m_PressedColor; }
            set { m_PressedColor = value; }
        }

        public Color selectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public Color disabledColor
        {
            get { return m_DisabledColor; }
            set { m_DisabledColor = value; }
        }

        /// <summary>
        /// Unity's defaults: white, light grey when highlighted or selected, grey when pressed, and
        /// half-transparent grey when disabled.
        /// </summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock _block = new ColorBlock();
                _block.m_NormalColor = new Color(1f, 1f, 1f, 1f);
                _block.m_HighlightedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f);
                _block.m_PressedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 1f);
                _block.m_SelectedColor = new Color(245f / 255f, 245f / 255f, 245f / 255f, 1f);
                _block.m_DisabledColor = new Color(200f / 255f, 200f / 255f, 200f / 255f, 128f / 255f);
                return _block;
            }
        }
    }

    /// <summary>
    /// Base of the UI controls: works out the selection state from the pointer, the selection and
    /// interactable, and calls DoStateTransition on every change (no renderer, so no tint of its own).
    /// </summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Unity also has None and Animation transitions; this stub has only these two.
        /// </summary>
        public enum Transition
        {
            ColorTint,
            SpriteSwap
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;
        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private Graphic m_TargetGraphic;

        /// <summary>
        /// No pointer-exit handler clears this flag here, unlike Unity, so once the pointer enters,
        /// the control reports Highlighted until it is disabled.
        /// </summary>
        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        public Transition transition
        {
            get { return m_Transition; }
            set
            {
                if (m_Transition != value)
                {
                    m_Transition = value;
                    OnSetProperty();
                }
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                if (!m_Colors.Equals(value))
                {
                    m_Colors = value;
                    OnSetProperty();
                }
            }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set
            {
                if (m_TargetGraphic != value)
                {
                    m_TargetGraphic = value;
                    OnSetProperty();
                }
            }
        }

        /// <summary>
        /// Turning it off also drops the selection when this object holds it.
        /// </summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        public virtual bool IsInteractable()
        {
            // Only the control's own flag counts here, while Unity also requires every parent
            // CanvasGroup to allow interaction.
            return m_Interactable;
        }

        /// <summary>
        /// Disabled first, then pressed, selected, highlighted, normal.
        /// </summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (hasSelection)
                {
                    return SelectionState.Selected;
                }
                if (isPointerInside)
                {
                    return SelectionState.Highlighted;
                }
                return SelectionState.Normal;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                hasSelection = true;
            }
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            // Only the flags are reset here, while Unity also snaps the tint or sprite back to its
            // resting look.
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            base.OnDisable();
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, false);
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            DoStateTransition(currentSelectionState, false);
        }

        // The engine tints the graphic's renderer and never Graphic.color, which belongs to the app;
        // nothing is drawn here, so the base transition does nothing.
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        /// <summary>
        /// Makes this the event system's selected object.
        /// </summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// A press on an interactable control also selects it.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any pointer button presses and selects here, while Unity ignores every button but
            // the left and selects only when the navigation mode is not None.
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            // Any button's release counts here, while Unity reacts only to the left button.
            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }
    }
}
