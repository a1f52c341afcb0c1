// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    /// <summary>
    /// Position, rotation and scale relative to the parent, and the children in sibling order.
    /// World values compose the parents' (scale is applied per axis, without skew).
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Read-only in this stub, while in Unity parent also has a setter that moves the object
        /// and keeps its world position, rotation and scale, as SetParent(value, true) does.
        /// </summary>
        public Transform parent
        {
            get { return m_Parent; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.LocalToWorld(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.WorldToLocal(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity, where setting forward, right or up turns the
        /// transform to match.
        /// </summary>
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        // The scale of the whole chain, axis by axis.
        internal Vector3 lossyScale
        {
            // Internal in this stub, while Unity exposes lossyScale as a public read-only
            // property.
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public void Translate(Vector3 _translation, Space _relativeTo = Space.Self)
        {
            position += _relativeTo == Space.World ? _translation : rotation * _translation;
        }

        /// <summary>
        /// Turns forward towards the point, with up as close to the world up as can be.
        /// </summary>
        public void LookAt(Vector3 _worldPosition)
        {
            Vector3 direction = _worldPosition - position;
            if (direction.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, unlike
        /// Unity, which throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int _index)
        {
            return children[_index];
        }

        /// <summary>
        /// A descendant by name path ("a/b"), inactive ones included; null when missing.
        /// </summary>
        public Transform Find(string _path)
        {
            Transform current = this;
            foreach (string part in _path.Split('/'))
            {
                current = current.children.Find(c => c.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        /// <summary>
        /// Moves this object under the parent (null = a root). With _worldPositionStays the world
        /// position and rotation are kept, else the local values.
        /// </summary>
        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            if (_parent == m_Parent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            List<GameObject> before = Engine.ActiveObjects(gameObject);
            Detach();
            m_Parent = _parent;
            if (_parent == null)
            {
                Engine.AddRoot(gameObject);
            }
            else
            {
                _parent.children.Add(this);
            }
            if (_worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Engine.UpdateActivation(gameObject, before);
        }

        public void SetSiblingIndex(int _index)
        {
            List<Transform> siblings = m_Parent != null ? m_Parent.children : null;
            // A root object keeps its place in this stub, unlike Unity, where SetSiblingIndex also
            // reorders root objects within their scene.
            if (siblings == null)
            {
                return;
            }
            siblings.Remove(this);
            siblings.Insert(System.Math.Clamp(_index, 0, siblings.Count), this);
        }

        /// <summary>
        /// The children, read by index while iterating (as Unity).
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        // Takes this object out of its parent's children or out of the roots.
        internal void Detach()
        {
            if (m_Parent != null)
            {
                m_Parent.children.Remove(this);
            }
            else
            {
                Engine.RemoveRoot(gameObject);
            }
            m_Parent = null;
        }

        // Puts _other in this transform's place (same values, parent, children).
        internal void ReplaceWith(Transform _other)
        {
            _other.m_LocalPosition = m_LocalPosition;
            _other.m_LocalRotation = m_LocalRotation;
            _other.m_LocalScale = m_LocalScale;
            _other.m_Parent = m_Parent;
            _other.children.AddRange(children);
            foreach (Transform child in children)
            {
                child.m_Parent = _other;
            }
            if (m_Parent != null)
            {
                m_Parent.children[m_Parent.children.IndexOf(this)] = _other;
            }
            gameObject.Attach(_other);
            destroyed = true;
        }

        private Vector3 LocalToWorld(Vector3 _point)
        {
            Vector3 p = m_LocalRotation * Vector3.Scale(m_LocalScale, _point) + m_LocalPosition;
            return m_Parent == null ? p : m_Parent.LocalToWorld(p);
        }

        private Vector3 WorldToLocal(Vector3 _point)
        {
            Vector3 p = (m_Parent == null ? _point : m_Parent.WorldToLocal(_point)) - m_LocalPosition;
            p = Quaternion.Inverse(m_LocalRotation) * p;
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        private static float Divide(float _a, float _b)
        {
            return _b == 0f ? 0f : _a / _b;
        }
    }

    /// <summary>
    /// A Transform with a UI rectangle: size = sizeDelta + (anchorMax - anchorMin) * parent size; a
    /// root has its sizeDelta, a root Canvas the screen size. The pivot is the centre; the anchored
    /// position is the local x, y.
    /// </summary>
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { m_AnchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { m_AnchorMax = value; }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        /// <summary>
        /// Upper-right corner relative to the upper-right anchor.
        /// </summary>
        public Vector2 offsetMax
        {
            get { return anchoredPosition + m_SizeDelta * 0.5f; }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += offset * 0.5f;
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size();
                return new Rect(-size.x / 2f, -size.y / 2f, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis _axis, float _size)
        {
            Vector2 parentSize = ParentSize();
            if (_axis == Axis.Horizontal)
            {
                m_SizeDelta.x = _size - parentSize.x * (m_AnchorMax.x - m_AnchorMin.x);
            }
            else
            {
                m_SizeDelta.y = _size - parentSize.y * (m_AnchorMax.y - m_AnchorMin.y);
            }
        }

        private Vector2 Size()
        {
            if (m_Parent == null && gameObject.GetComponent<Canvas>() != null)
            {
                return new Vector2(Screen.width, Screen.height);
            }
            Vector2 parentSize = ParentSize();
            return new Vector2(m_SizeDelta.x + (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x,
                m_SizeDelta.y + (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y);
        }

        private Vector2 ParentSize()
        {
            return m_Parent is RectTransform parentRect ? parentRect.Size() : Vector2.zero;
        }
    }
}
