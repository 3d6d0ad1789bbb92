// Stand-in for the engine's coroutine support: YieldInstruction and the waits a coroutine can yield
// (WaitForSeconds, WaitForSecondsRealtime, WaitForEndOfFrame, Coroutine, AsyncOperation), and the scheduler
// that resumes coroutines once per frame after Update (WaitForEndOfFrame ones at the end of the frame).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is fixed at true unless a subclass overrides it, so yielding an AsyncOperation
        /// waits only one frame. The engine's isDone stays false until the operation completes.
        /// </summary>
        public virtual bool isDone => true;
    }

    // A running coroutine; yielding it waits until it has finished (or was stopped).
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float until;
        internal bool done;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Running)
                if (ReferenceEquals(c.owner, owner) && !c.done && match(c))
                    c.done = true;
        }

        internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);

        internal static void Clear() => s_Running.Clear();

        // Resumes the coroutines whose wait is over: the normal pass runs after Update, the end-of-frame pass
        // after it. Coroutines started during a pass wait for a later one.
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (!c.done && Ready(c, endOfFrame))
                    Advance(c);
            s_Running.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame)
                return endOfFrame && Time.frameCount >= c.waitFrame;
            if (endOfFrame || Time.frameCount <= c.waitFrame)
                return false;
            switch (c.wait)
            {
                case WaitForSeconds _:
                    return Time.time >= c.until;
                case WaitForSecondsRealtime _:
                    return Time.unscaledTime >= c.until;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator e = c.stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    c.done = true;
                    Debug.LogException(ex);
                    return;
                }
                if (c.done)
                    return;
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds ws)
                    c.until = Time.time + ws.seconds;
                else if (y is WaitForSecondsRealtime wr)
                    c.until = Time.unscaledTime + wr.seconds;
                else if (y is WaitForEndOfFrame)
                    c.waitFrame = Engine.EndOfFrameTarget();
                return;
            }
        }
    }
}
