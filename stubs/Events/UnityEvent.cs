// Stand-in for UnityEngine.Events: not the real package; only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Runtime listeners only; like Unity they are not carried over to clones.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> calls;
        private List<UnityAction> Calls => calls ??= new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) Calls.Add(call); }
        public void RemoveAllListeners() { Calls.Clear(); }
        // A snapshot is invoked, so listeners may add or remove listeners while it runs.
        public void Invoke() { foreach (var c in Calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private List<UnityAction<T0>> calls;
        private List<UnityAction<T0>> Calls => calls ??= new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { if (call != null) Calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var c in Calls.ToArray()) c(arg0); }
    }
}
