// Stand-in for the UnityThreading asset (UnityThreadHelper, ActionThread, Dispatcher): worker threads and a main-thread action queue.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace UnityThreading
{
    /// <summary>
    /// A background thread running one action.
    /// </summary>
    public class ActionThread
    {
        readonly Thread thread;

        internal ActionThread(Action action)
        {
            thread = new Thread(() =>
            {
                UnityThreadHelper.onWorker = true;
                action();
            });
            thread.IsBackground = true;
        }

        internal void Start()
        {
            thread.Start();
        }

        public void Abort()
        {
            if (thread.IsAlive)
            {
                thread.Abort();
            }
        }
    }

    /// <summary>
    /// Queues actions from any thread; they run on the main thread, in order, on the next frame.
    /// </summary>
    public class Dispatcher
    {
        readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

        public void Dispatch(Action action)
        {
            queue.Enqueue(action);
        }

        internal void Run()
        {
            Action action;
            while (queue.TryDequeue(out action))
            {
                action();
            }
        }
    }
}

/// <summary>
/// The first use from the main thread creates a hidden object whose Update runs the dispatcher's
/// queue each frame.
/// </summary>
public class UnityThreadHelper : MonoBehaviour
{
    static readonly UnityThreading.Dispatcher dispatcher = new UnityThreading.Dispatcher();
    static UnityThreadHelper pump;
    [ThreadStatic] internal static bool onWorker;

    public static UnityThreading.Dispatcher Dispatcher
    {
        get
        {
            EnsurePump();
            return dispatcher;
        }
    }

    public static UnityThreading.ActionThread CreateThread(Action action)
    {
        EnsurePump();
        UnityThreading.ActionThread thread = new UnityThreading.ActionThread(action);
        thread.Start();
        return thread;
    }

    static void EnsurePump()
    {
        if (!onWorker && pump == null)
        {
            pump = new GameObject("UnityThreadHelper").AddComponent<UnityThreadHelper>();
        }
    }

    void Update()
    {
        dispatcher.Run();
    }
}
