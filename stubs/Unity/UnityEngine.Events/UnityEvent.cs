// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent with its listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Holds listeners in the order they were added; Invoke calls a snapshot so listeners may change the list. Listeners
    /// added while a prefab is built stand for the ones wired in the inspector: they are persistent, and Instantiate copies them.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        internal readonly List<Delegate> persistent = new List<Delegate>();

        protected void Add(Delegate d)
        {
            if (d == null) return;
            listeners.Add(d);
            if (Lifecycle.buildingPrefab > 0) persistent.Add(d);
        }

        internal void AddPersistent(Delegate d) { listeners.Add(d); persistent.Add(d); }
        protected void Remove(Delegate d) { listeners.RemoveAll(l => l.Equals(d)); }
        public void RemoveAllListeners() { listeners.Clear(); }
        protected Delegate[] Snapshot() { return listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> a in Snapshot()) a(arg0, arg1, arg2); }
    }
}
