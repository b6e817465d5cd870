/*
 * Lets any thread queue actions to run on Unity's main thread. AddTask enqueues under a lock, and
 * Update on the dispatcher's object dequeues and runs the actions until the queue is empty.
 * ClearQueue swaps in an empty queue, which discards pending actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class ThreadDispatcher : MonoBehaviour
{
    public static Queue<Action> _tasks;
    private static readonly object _tasksLock = new object();

    void Awake()
    {
        lock (_tasksLock)
        {
            if (_tasks == null)
            {
                _tasks = new Queue<Action>();
            }
        }
    }

    public static void AddTask(Action a)
    {
        lock (_tasksLock)
        {
            if (_tasks == null)
            {
                _tasks = new Queue<Action>();
            }
            _tasks.Enqueue(a);
        }
    }

    void Update()
    {
        while (true)
        {
            Action task;
            // Each task runs outside the lock, so it may call AddTask itself; tasks queued that
            // way run in the same Update.
            lock (_tasksLock)
            {
                if (_tasks.Count == 0)
                {
                    break;
                }
                task = _tasks.Dequeue();
            }
            if (task != null)
            {
                task();
            }
        }
    }

    public static void ClearQueue()
    {
        lock (_tasksLock)
        {
            _tasks = new Queue<Action>();
        }
        Debug.Log("Threads Cleared");
    }
}
