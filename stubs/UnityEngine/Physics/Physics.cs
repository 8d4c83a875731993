// Stand-in for Unity's Physics (trigger messages only): not the engine; only what the game calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        // Pairs whose boxes overlapped at the last step, either order.
        static readonly HashSet<Pair> touching = new HashSet<Pair>();
        static readonly Dictionary<(Type, string), MethodInfo> handlers = new Dictionary<(Type, string), MethodInfo>();

        internal static void ResetWorld() { touching.Clear(); }

        // Once a frame: two live colliders, one a trigger, whose world boxes overlap, get
        // OnTriggerEnter when that starts and OnTriggerExit when it ends. A pair whose collider is
        // disabled, deactivated or destroyed is dropped without a message, as in Unity.
        internal static void StepTriggers()
        {
            var live = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (Live(c)) live.Add(c);
            var boxes = new Bounds[live.Count];
            var bodies = new Rigidbody[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                boxes[i] = live[i].bounds;
                bodies[i] = live[i].GetComponentInParent<Rigidbody>();
            }

            // Sweep along x: only boxes whose x spans meet are compared.
            var order = new int[live.Count];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (p, q) => boxes[p].min.x.CompareTo(boxes[q].min.x));
            var now = new List<Pair>();
            for (int oi = 0; oi < order.Length; oi++)
                for (int oj = oi + 1; oj < order.Length && boxes[order[oj]].min.x <= boxes[order[oi]].max.x; oj++)
                {
                    int i = order[oi], j = order[oj];
                    Collider a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue; // parts of one body
                    if (boxes[i].Intersects(boxes[j])) now.Add(new Pair(a, b));
                }

            var nowSet = new HashSet<Pair>(now);
            var ended = new List<Pair>();
            foreach (var p in touching) if (!nowSet.Contains(p)) ended.Add(p);
            foreach (var p in ended)
            {
                touching.Remove(p);
                if (!Live(p.a) || !Live(p.b)) continue;
                Send(p.a, "OnTriggerExit", p.b);
                Send(p.b, "OnTriggerExit", p.a);
            }
            foreach (var p in now)
            {
                if (touching.Contains(p) || !Live(p.a) || !Live(p.b)) continue;
                touching.Add(p);
                Send(p.a, "OnTriggerEnter", p.b);
                if (Live(p.b) && Live(p.a)) Send(p.b, "OnTriggerEnter", p.a);
            }
        }

        static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // To every MonoBehaviour on the collider's object, enabled or not, as Unity does.
        static void Send(Collider to, string message, Collider other)
        {
            foreach (var mb in to.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                var m = Handler(mb.GetType(), message);
                if (m == null) continue;
                // An exception is logged and the step goes on, as in Unity.
                try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, new object[] { other }, null); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static MethodInfo Handler(Type type, string message)
        {
            if (handlers.TryGetValue((type, message), out var found)) return found;
            MethodInfo m = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(message, flags, null, new[] { typeof(Collider) }, null);
            handlers[(type, message)] = m;
            return m;
        }

        readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider a, b;
            public Pair(Collider a, Collider b) { this.a = a; this.b = b; }
            public bool Equals(Pair o) =>
                (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            public override bool Equals(object o) => o is Pair p && Equals(p);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
        }
    }
}
