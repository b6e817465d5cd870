// Stand-in for Unity's main-thread synchronization context: an await inside a script continues on the frame loop, after Update.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        internal static readonly MainThreadContext instance = new MainThreadContext();
        static readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        static Thread loopThread;

        /// <summary>True on the thread that runs the frames (and on any thread before the first frame).</summary>
        internal static bool OnLoopThread { get { return loopThread == null || loopThread == Thread.CurrentThread; } }
        internal static void SetLoopThread() { loopThread = Thread.CurrentThread; }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue) queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == loopThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }

        /// <summary>Runs the callbacks posted so far; called once a frame on the loop's thread.</summary>
        internal static void RunPending()
        {
            while (true)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (queue)
                {
                    if (queue.Count == 0) return;
                    item = queue.Dequeue();
                }
                try { item.Key(item.Value); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Clear() { lock (queue) queue.Clear(); loopThread = null; }
    }
}
