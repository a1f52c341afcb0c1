// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The player's inside: the scene's root objects, the lifecycle messages, the frame loop with
    /// its coroutines, Invoke calls and end-of-frame destruction. Host drives it.
    /// </summary>
    internal static class Engine
    {
        private static readonly List<GameObject> s_Roots = new List<GameObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_Invokes = new List<Invocation>();
        private static readonly List<(Object target, double due)> s_Doomed = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static double time;
        internal static float deltaTime;
        internal static int frameCount;
        // Between Update and the end-of-frame pass of a running frame.
        private static bool s_BeforeEndOfFrame;
        private static bool s_SceneLoadPending;

        private sealed class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public double due;
        }

        // ---- Scene roots ----

        internal static void AddRoot(GameObject _go)
        {
            s_Roots.Add(_go);
        }

        internal static void RemoveRoot(GameObject _go)
        {
            s_Roots.Remove(_go);
        }

        internal static GameObject[] Roots()
        {
            return s_Roots.ToArray();
        }

        // ---- Activation and lifecycle messages ----

        /// <summary>
        /// The objects of _go's subtree that are active in the hierarchy, parents first.
        /// </summary>
        internal static List<GameObject> ActiveObjects(GameObject _go)
        {
            List<GameObject> list = new List<GameObject>();
            if (_go.activeInHierarchy)
            {
                AddActive(_go, list);
            }
            return list;
        }

        private static void AddActive(GameObject _go, List<GameObject> _list)
        {
            if (!_go.activeSelf)
            {
                return;
            }
            _list.Add(_go);
            foreach (Transform child in _go.transform.children)
            {
                AddActive(child.gameObject, _list);
            }
        }

        private static List<GameObject> Subtree(GameObject _go, List<GameObject> _list = null)
        {
            _list ??= new List<GameObject>();
            _list.Add(_go);
            foreach (Transform child in _go.transform.children)
            {
                Subtree(child.gameObject, _list);
            }
            return _list;
        }

        /// <summary>
        /// After a change of activeSelf or parent: OnDisable (and coroutines stopped) for the objects
        /// that left the active hierarchy, Awake/OnEnable for the ones that joined it.
        /// </summary>
        internal static void UpdateActivation(GameObject _go, List<GameObject> _before)
        {
            List<GameObject> after = ActiveObjects(_go);
            HashSet<GameObject> wasActive = new HashSet<GameObject>(_before, ReferenceEqualityComparer.Instance);
            HashSet<GameObject> isActive = new HashSet<GameObject>(after, ReferenceEqualityComparer.Instance);
            foreach (GameObject go in _before)
            {
                if (!isActive.Contains(go) && !go.activeInHierarchy)
                {
                    foreach (Component component in go.components.ToArray())
                    {
                        if (component is Behaviour behaviour && behaviour.isLive)
                        {
                            SetLive(behaviour, false);
                        }
                        if (component is MonoBehaviour mono)
                        {
                            StopCoroutines(mono, null);
                        }
                    }
                }
            }
            foreach (GameObject go in after)
            {
                if (!wasActive.Contains(go))
                {
                    foreach (Component component in go.components.ToArray())
                    {
                        if (go.activeInHierarchy)
                        {
                            Awaken(component);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Awake once, then OnEnable when enabled, for a component of an active object.
        /// </summary>
        internal static void Awaken(Component _component)
        {
            if (!(_component is Behaviour behaviour) || behaviour.destroyed)
            {
                return;
            }
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.isLive && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                SetLive(behaviour, true);
            }
        }

        internal static void SetLive(Behaviour _behaviour, bool _live)
        {
            _behaviour.isLive = _live;
            Call(_behaviour, _live ? "OnEnable" : "OnDisable");
        }

        /// <summary>
        /// Calls the message on a MonoBehaviour: the most derived declaration with no parameters,
        /// public or not (virtual ones dispatch as usual). An exception is logged, as in Unity.
        /// </summary>
        internal static object Call(Behaviour _behaviour, string _message)
        {
            if (!(_behaviour is MonoBehaviour))
            {
                return null;
            }
            MethodInfo method = FindMethod(_behaviour.GetType(), _message);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(_behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static MethodInfo FindMethod(Type _type, string _name)
        {
            if (s_Methods.TryGetValue((_type, _name), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = _type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(_name, flags, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            s_Methods[(_type, _name)] = found;
            return found;
        }

        // ---- Destruction ----

        internal static void ScheduleDestroy(Object _target, double _due)
        {
            s_Doomed.Add((_target, _due));
        }

        /// <summary>
        /// OnDisable, then OnDestroy (for awoken scripts), then the object and its subtree are gone.
        /// </summary>
        internal static void DestroyNow(Object _target)
        {
            if (_target.destroyed)
            {
                return;
            }
            if (_target is GameObject go)
            {
                List<GameObject> all = Subtree(go);
                foreach (GameObject g in all)
                {
                    foreach (Component component in g.components.ToArray())
                    {
                        Retire(component);
                    }
                }
                if (!go.destroyed)
                {
                    go.transform.Detach();
                }
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component component in g.components)
                    {
                        component.destroyed = true;
                    }
                }
            }
            else if (_target is Component component && !(component is Transform))
            {
                // A Transform never reaches this branch, and nothing happens to it, with no
                // message. Unity logs an error instead, saying that destroying the Transform
                // component is not permitted.
                Retire(component);
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else if (!(_target is Component))
            {
                _target.destroyed = true;
            }
        }

        private static void Retire(Component _component)
        {
            if (!(_component is Behaviour behaviour))
            {
                return;
            }
            if (behaviour.isLive)
            {
                SetLive(behaviour, false);
            }
            if (behaviour is MonoBehaviour mono)
            {
                StopCoroutines(mono, null);
                s_Invokes.RemoveAll(i => i.target == mono);
            }
            if (behaviour.awoken)
            {
                behaviour.awoken = false;
                Call(behaviour, "OnDestroy");
            }
        }

        internal static void RequestSceneLoad()
        {
            s_SceneLoadPending = true;
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour _owner, IEnumerator _routine)
        {
            if (_routine == null)
            {
                return null;
            }
            if (!_owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + _owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(_owner, _routine);
            s_Coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Stops the owner's coroutine started with that enumerator, or all of them (null).
        /// </summary>
        internal static void StopCoroutines(MonoBehaviour _owner, IEnumerator _routine)
        {
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.owner == _owner && (_routine == null || coroutine.root == _routine))
                {
                    coroutine.done = true;
                    s_Coroutines.Remove(coroutine);
                }
            }
        }

        /// <summary>
        /// Runs the coroutine until its next wait: a nested enumerator runs inside it, a finished
        /// Coroutine is passed over, anything else is a wait the frame loop checks.
        /// </summary>
        private static void Step(Coroutine _coroutine)
        {
            while (!_coroutine.done)
            {
                IEnumerator top = _coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _coroutine.done = true;
                    s_Coroutines.Remove(_coroutine);
                    return;
                }
                if (_coroutine.done)
                {
                    return;
                }
                if (!more)
                {
                    _coroutine.stack.Pop();
                    if (_coroutine.stack.Count == 0)
                    {
                        Finish(_coroutine);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    _coroutine.stack.Push(nested);
                    continue;
                }
                if (current is Coroutine child)
                {
                    if (child.done)
                    {
                        continue;
                    }
                    child.waiter = _coroutine;
                }
                _coroutine.wait = current;
                _coroutine.waitFrame = frameCount;
                if (current is WaitForSeconds seconds)
                {
                    _coroutine.resumeTime = time + seconds.seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    _coroutine.waitFrame = s_BeforeEndOfFrame ? frameCount - 1 : frameCount;
                }
                return;
            }
        }

        // A finished coroutine resumes the one that waits for it at once.
        private static void Finish(Coroutine _coroutine)
        {
            _coroutine.done = true;
            s_Coroutines.Remove(_coroutine);
            Coroutine waiter = _coroutine.waiter;
            if (waiter != null && !waiter.done && waiter.wait == _coroutine)
            {
                waiter.wait = null;
                Step(waiter);
            }
        }

        private static void ResumeCoroutines(bool _endOfFrame)
        {
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (coroutine.done || coroutine.wait is Coroutine || frameCount <= coroutine.waitFrame)
                {
                    continue;
                }
                bool ready;
                if (coroutine.wait is WaitForEndOfFrame)
                {
                    ready = _endOfFrame;
                }
                else if (_endOfFrame)
                {
                    ready = false;
                }
                else if (coroutine.wait is WaitForSeconds)
                {
                    // A small margin absorbs the float steps of the clock.
                    ready = time + 1e-5 >= coroutine.resumeTime;
                }
                else if (coroutine.wait is AsyncOperation operation)
                {
                    ready = operation.isDone;
                }
                else
                {
                    ready = true;
                }
                if (ready)
                {
                    coroutine.wait = null;
                    Step(coroutine);
                }
            }
        }

        /// <summary>
        /// Whether a coroutine waits for an operation that is not done (real I/O in flight).
        /// </summary>
        internal static bool OperationPending()
        {
            foreach (Coroutine coroutine in s_Coroutines)
            {
                if (coroutine.wait is AsyncOperation operation && !operation.isDone)
                {
                    return true;
                }
            }
            return false;
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour _target, string _method, float _delay)
        {
            s_Invokes.Add(new Invocation { target = _target, method = _method, due = time + _delay });
        }

        internal static void CancelInvoke(MonoBehaviour _target, string _method)
        {
            s_Invokes.RemoveAll(i => i.target == _target && i.method == _method);
        }

        private static void RunInvokes()
        {
            foreach (Invocation invocation in s_Invokes.ToArray())
            {
                if (invocation.due <= time + 1e-5 && s_Invokes.Remove(invocation) && invocation.target)
                {
                    if (FindMethod(invocation.target.GetType(), invocation.method) == null)
                    {
                        Debug.LogError("Trying to Invoke method: " + invocation.target.GetType().Name + "." + invocation.method + " couldn't be called.");
                        continue;
                    }
                    Call(invocation.target, invocation.method);
                }
            }
        }

        // ---- The frame ----

        /// <summary>
        /// The scripts that run this frame, in hierarchy order.
        /// </summary>
        private static List<MonoBehaviour> LiveScripts()
        {
            // Scripts are collected root by root, with parents before children. Unity sets no such
            // order between scripts unless an execution order is configured for them.
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject root in Roots())
            {
                foreach (GameObject go in ActiveObjects(root))
                {
                    foreach (Component component in go.components)
                    {
                        if (component is MonoBehaviour mono && mono.isActiveAndEnabled)
                        {
                            list.Add(mono);
                        }
                    }
                }
            }
            return list;
        }

        internal static void RunFrame(float _deltaTime)
        {
            frameCount++;
            deltaTime = _deltaTime;
            time += _deltaTime;
            s_BeforeEndOfFrame = true;

            foreach (MonoBehaviour mono in LiveScripts())
            {
                if (!mono.started && mono.isActiveAndEnabled)
                {
                    mono.started = true;
                    if (Call(mono, "Start") is IEnumerator routine)
                    {
                        StartCoroutine(mono, routine);
                    }
                }
            }
            RunMessage("Update");
            ResumeCoroutines(false);
            RunInvokes();
            RunMessage("LateUpdate");

            s_BeforeEndOfFrame = false;
            ResumeCoroutines(true);

            foreach (var doomed in s_Doomed.ToArray())
            {
                if (doomed.due <= time + 1e-5)
                {
                    s_Doomed.Remove(doomed);
                    DestroyNow(doomed.target);
                }
            }
            if (s_SceneLoadPending)
            {
                s_SceneLoadPending = false;
                foreach (GameObject root in Roots())
                {
                    if (!root.dontDestroyOnLoad)
                    {
                        DestroyNow(root);
                    }
                }
            }
        }

        private static void RunMessage(string _message)
        {
            foreach (MonoBehaviour mono in LiveScripts())
            {
                if (mono.started && mono.isActiveAndEnabled)
                {
                    Call(mono, _message);
                }
            }
        }

        /// <summary>
        /// Destroys every object and forgets all pending work; the clock goes back to 0.
        /// </summary>
        internal static void Reset()
        {
            foreach (GameObject root in Roots())
            {
                DestroyNow(root);
            }
            s_Roots.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Doomed.Clear();
            s_SceneLoadPending = false;
            s_BeforeEndOfFrame = false;
            time = 0;
            deltaTime = 0f;
            frameCount = 0;
        }
    }
}
