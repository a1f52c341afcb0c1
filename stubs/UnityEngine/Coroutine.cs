// Stand-in for the Unity engine (core): plain, runs the app's code; not the real engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Something a coroutine can wait for.
    /// </summary>
    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine: its stack of nested enumerators and what it waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal double resumeTime;
        internal bool done;
        // The coroutine that yielded this one.
        internal Coroutine waiter;

        internal Coroutine(MonoBehaviour _owner, IEnumerator _root)
        {
            owner = _owner;
            root = _root;
            stack.Push(_root);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    /// <summary>
    /// Resumes after LateUpdate, at the end of the frame.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// A piece of work that ends later; a coroutine that yields it resumes once isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone
        {
            get { return IsDone; }
        }

        // Subclasses (web requests) tell when their work has ended.
        protected virtual bool IsDone
        {
            get { return true; }
        }
    }
}
