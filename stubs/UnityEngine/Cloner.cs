// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate: clones a whole hierarchy. Each component is made with its constructor, then its
    /// serialized fields are copied as Unity would: public or [SerializeField], not static, readonly
    /// or [NonSerialized]; [Serializable] classes, arrays and lists by value; Objects (and delegate
    /// targets) inside the original hierarchy re-pointed to their clones, other Objects kept.
    /// </summary>
    internal static class Cloner
    {
        // Unity's limit on nested [Serializable] classes.
        private const int MaxDepth = 10;

        internal static Object Clone(Object _original, Transform _parent)
        {
            GameObject original = _original as GameObject ?? (_original as Component)?.gameObject;
            if (original == null)
            {
                Object copy = _original.ShallowCopy();
                copy.name = _original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneObject(original, map);
            clone.name = original.name + "(Clone)";
            // The clone keeps the original's local values (as a prefab's), under the given parent.
            if (_parent == null)
            {
                Engine.AddRoot(clone);
            }
            else
            {
                clone.transform.m_Parent = _parent;
                _parent.children.Add(clone.transform);
            }

            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            Engine.UpdateActivation(clone, new List<GameObject>());
            return map[_original];
        }

        // The objects, transforms and components, without field values and without messages.
        private static GameObject CloneObject(GameObject _original, Dictionary<Object, Object> _map)
        {
            GameObject copy = new GameObject(true);
            copy.name = _original.name;
            copy.tag = _original.tag;
            copy.m_ActiveSelf = _original.activeSelf;
            _map[_original] = copy;
            foreach (Component component in _original.components)
            {
                Component clone;
                if (component is Transform transform)
                {
                    clone = CloneTransform(transform);
                }
                else
                {
                    clone = (Component)Activator.CreateInstance(component.GetType(), true);
                }
                copy.Attach(clone);
                _map[component] = clone;
            }
            foreach (Transform child in _original.transform.children)
            {
                GameObject childCopy = CloneObject(child.gameObject, _map);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static Transform CloneTransform(Transform _original)
        {
            Transform copy = _original is RectTransform ? new RectTransform() : new Transform();
            copy.m_LocalPosition = _original.m_LocalPosition;
            copy.m_LocalRotation = _original.m_LocalRotation;
            copy.m_LocalScale = _original.m_LocalScale;
            if (_original is RectTransform rect)
            {
                RectTransform rectCopy = (RectTransform)copy;
                rectCopy.m_AnchorMin = rect.m_AnchorMin;
                rectCopy.m_AnchorMax = rect.m_AnchorMax;
                rectCopy.m_SizeDelta = rect.m_SizeDelta;
            }
            return copy;
        }

        private static void CopyFields(object _source, object _target, Dictionary<Object, Object> _map, int _depth)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = _source.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (IsSerialized(field) && IsSerializable(field.FieldType))
                    {
                        field.SetValue(_target, CopyValue(field.GetValue(_source), _map, _depth));
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo _field)
        {
            return !_field.IsInitOnly && !_field.IsLiteral && !_field.IsNotSerialized
                && (_field.IsPublic || _field.IsDefined(typeof(SerializeField), true));
        }

        // Delegates only as elements of a list or array (UnityEvent's listeners).
        private static bool IsSerializable(Type _type, bool _element = false)
        {
            // Every struct passes here and is then copied whole as one boxed value, with all of
            // its fields. Unity copies only primitives, enums, its own structs and [Serializable]
            // structs, and within those only their serialized fields.
            if (_type.IsValueType || _type == typeof(string) || typeof(Object).IsAssignableFrom(_type))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(_type))
            {
                return _element;
            }
            if (_type.IsArray)
            {
                return IsSerializable(_type.GetElementType(), true);
            }
            if (_type.IsGenericType && _type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(_type.GetGenericArguments()[0], true);
            }
            // Own [Serializable] classes; the framework's (Dictionary ...) are not serialized by Unity.
            return _type.IsClass && !_type.IsAbstract && _type.IsDefined(typeof(SerializableAttribute), false)
                && _type.Assembly != typeof(object).Assembly;
        }

        private static object CopyValue(object _value, Dictionary<Object, Object> _map, int _depth)
        {
            if (_value == null || _value is string || _value.GetType().IsValueType)
            {
                return _value;
            }
            if (_value is Object obj)
            {
                return _map.TryGetValue(obj, out Object clone) ? clone : obj;
            }
            if (_value is Delegate call)
            {
                return Repoint(call, _map);
            }
            if (_value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), _map, _depth), i);
                }
                return copy;
            }
            Type type = _value.GetType();
            if (_value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, _map, _depth));
                }
                return copy;
            }
            if (_depth >= MaxDepth)
            {
                return null;
            }
            object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(_value, instance, _map, _depth + 1);
            return instance;
        }

        // A listener whose target is inside the original hierarchy now calls the clone.
        private static Delegate Repoint(Delegate _call, Dictionary<Object, Object> _map)
        {
            Delegate result = null;
            foreach (Delegate part in _call.GetInvocationList())
            {
                Delegate repointed = part;
                if (part.Target is Object target && _map.TryGetValue(target, out Object clone))
                {
                    repointed = Delegate.CreateDelegate(part.GetType(), clone, part.Method);
                }
                result = Delegate.Combine(result, repointed);
            }
            return result;
        }
    }
}
