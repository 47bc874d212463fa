// Stand-in for the Unity engine (not Unity's code): UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // Runtime listeners only; each Invoke calls a snapshot of them in the order they were added.
    // A copy made by Instantiate has no listeners (null entries are skipped).
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        internal void Add(Delegate d) { if (d != null) listeners.Add(d); }
        internal Delegate[] Snapshot() => listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) if (d is UnityAction a) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot()) if (d is UnityAction<T0> a) a(arg0);
        }
    }
}
