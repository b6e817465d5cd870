// Stand-in for Unity's coroutine scheduler and yield instructions: Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float resumeTime;
        internal bool finished;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction the scheduler asks each frame: it waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    /// <summary>An operation finishing later (a scene load, a web request); a coroutine yielding it waits until isDone.
    /// Subclasses in other stand-ins finish it with Finish(), or override isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        bool done;
        float progressValue;
        Action<AsyncOperation> completedHandlers;

        public virtual bool isDone { get { return done; } }
        public virtual float progress { get { return done ? 1f : progressValue; } }

        internal void SetProgress(float value) { progressValue = value; }
        internal void Finish()
        {
            if (done) return;
            done = true;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers != null) handlers(this);
        }
    }

    /// <summary>The scheduler: steps each coroutine after Update (yield null, WaitForSeconds in scaled time, a Coroutine, an AsyncOperation)
    /// or at the end of the frame (WaitForEndOfFrame). An exception ends the coroutine and is logged.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(Coroutine co)
        {
            if (co == null) return;
            co.finished = true;
            co.stack.Clear();
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in running.ToArray())
                if (co.owner == (object)owner) Stop(co);
        }

        internal static void Clear()
        {
            foreach (Coroutine co in running) Stop(co);
            running.Clear();
        }

        /// <summary>Runs the coroutine until its top enumerator yields something to wait for, or it ends.</summary>
        static void Step(Coroutine co)
        {
            while (!co.finished)
            {
                if (co.stack.Count == 0) { co.finished = true; break; }
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop(co);
                    Debug.LogException(e);
                    break;
                }
                if (co.finished) break;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                if (Ready(co, false)) continue;
                return;
            }
            running.Remove(co);
        }

        /// <summary>Whether what the coroutine waits for has come; a plain yield (null or any other value) waits for the next frame.</summary>
        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object y = co.wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (y is Coroutine other) return other.finished;
            if (y is AsyncOperation op) return op.isDone;
            if (endOfFrame || Time.frameCount <= co.waitFrame) return false;
            if (y is WaitForSeconds) return Time.time >= co.resumeTime;
            return true;
        }

        /// <summary>Resumes the coroutines whose wait is over; called after Update (endOfFrame false) and at the end of the frame.</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.finished) { running.Remove(co); continue; }
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { Stop(co); running.Remove(co); continue; }
                if (Ready(co, endOfFrame)) { co.wait = null; Step(co); }
            }
        }
    }
}
