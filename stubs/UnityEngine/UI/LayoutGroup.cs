// Stand-in for the Unity engine (UnityEngine.UI): plain, runs the app's code; not the real engine.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps the layout settings that the app reads and writes; children are not laid out.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField]
        protected RectOffset m_Padding = new RectOffset();
        [SerializeField]
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { m_ChildAlignment = value; }
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField]
        protected float m_Spacing = 0;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>
    /// Keeps the scroll position that the app sets; no content is moved.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        private float m_VerticalNormalizedPosition;

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }
    }

    /// <summary>
    /// Sizes its own RectTransform from the other side and the ratio (width / height) whenever the
    /// mode or ratio is set while it is active, and when it is enabled.
    /// </summary>
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth
        }

        [SerializeField]
        private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField]
        private float m_AspectRatio = 1;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set
            {
                m_AspectMode = value;
                UpdateRect();
            }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                m_AspectRatio = value;
                UpdateRect();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateRect();
        }

        private void UpdateRect()
        {
            RectTransform _rectTransform = GetComponent<RectTransform>();
            if (!IsActive() || _rectTransform == null)
            {
                return;
            }

            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _rectTransform.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _rectTransform.rect.height * m_AspectRatio);
                    break;
            }
        }
    }
}
