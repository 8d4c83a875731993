// Stand-in for the engine's object registry and lifecycle: not the engine; only what the game calls.
// Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy; Destroy and scene unloading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        static readonly List<(Object obj, float due)> delayed = new List<(Object, float)>();
        static readonly List<Object> doomed = new List<Object>();

        // Lifecycle methods, found by reflection (any access) on the type or its bases, as Unity does.
        internal sealed class Hooks
        {
            internal MethodInfo Awake, OnEnable, OnDisable, Start, Update, FixedUpdate, LateUpdate, OnDestroy;
        }
        static readonly Dictionary<Type, Hooks> hookCache = new Dictionary<Type, Hooks>();

        internal static Hooks HooksOf(Type type)
        {
            if (hookCache.TryGetValue(type, out Hooks h)) return h;
            MethodInfo Find(string n)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(n, flags, null, Type.EmptyTypes, null);
                    if (m != null) return m;
                }
                return null;
            }
            h = new Hooks
            {
                Awake = Find("Awake"), OnEnable = Find("OnEnable"), OnDisable = Find("OnDisable"), Start = Find("Start"),
                Update = Find("Update"), FixedUpdate = Find("FixedUpdate"), LateUpdate = Find("LateUpdate"), OnDestroy = Find("OnDestroy"),
            };
            hookCache[type] = h;
            return h;
        }

        // An exception is logged and the frame goes on, as in Unity. An IEnumerator Start becomes a coroutine.
        internal static void Call(Object target, MethodInfo m)
        {
            if (m == null) return;
            try
            {
                object r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (r is IEnumerator e && target is MonoBehaviour mb && Object.Alive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- activation ----
        internal static void ActivityChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (now == was || g.destroyed) return;
            if (now) Activate(g); else Deactivate(g);
        }

        // Parents first; Awake then OnEnable for each component in turn.
        internal static void Activate(GameObject g)
        {
            foreach (Component c in g.comps.ToArray())
            {
                if (!g.activeInHierarchy || g.destroyed) return;
                if (!c.destroyed) Wake(c);
            }
            foreach (Transform k in g.transform.kids.ToArray())
            {
                if (!g.activeInHierarchy) return;
                if (k.go.selfActive) Activate(k.go);
            }
        }

        internal static void Wake(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, c.hooks.Awake);
                if (c.destroyed || !c.go.activeInHierarchy) return;
            }
            if (!c.running && (!(c is Behaviour b) || b.on))
            {
                c.running = true;
                Call(c, c.hooks.OnEnable);
            }
        }

        // OnDisable for what was running; coroutines end.
        internal static void Deactivate(GameObject g)
        {
            foreach (Component c in g.comps.ToArray()) Sleep(c);
            foreach (Transform k in g.transform.kids.ToArray()) Deactivate(k.go);
        }

        static void Sleep(Component c)
        {
            if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
            if (!c.running) return;
            c.running = false;
            Call(c, c.hooks.OnDisable);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || b.destroyed || !b.go.activeInHierarchy) return;
            if (b.on && !b.running) { b.running = true; Call(b, b.hooks.OnEnable); }
            else if (!b.on && b.running) { b.running = false; Call(b, b.hooks.OnDisable); }
        }

        // ---- the frame ----
        static void EnsureStarted(Component c)
        {
            if (c.started || !c.running || c.destroyed) return;
            c.started = true;
            Call(c, c.hooks.Start);
        }

        internal static void StartPending()
        {
            foreach (Component c in comps.ToArray()) EnsureStarted(c);
        }

        // Components present when the phase begins; Start first for any not started yet.
        internal static void RunPhase(Func<Hooks, MethodInfo> pick)
        {
            // Components run in the order they were registered. Unity orders them by its script
            // execution order settings, which have no counterpart here.
            foreach (Component c in comps.ToArray())
            {
                if (!c.running || c.destroyed) continue;
                MethodInfo m = pick(c.hooks);
                if (m == null) continue;
                EnsureStarted(c);
                if (c.running && !c.destroyed) Call(c, m);
            }
        }

        // ---- destruction ----
        internal static void Destroy(Object o, float t)
        {
            if (!Object.Alive(o)) return;
            if (t > 0f) { delayed.Add((o, Time.time + t)); return; }
            if (o.destroyPending) return;
            o.destroyPending = true;
            doomed.Add(o);
        }

        internal static void FlushDestroys()
        {
            for (int i = 0; i < delayed.Count; i++)
                if (delayed[i].due <= Time.time) { Destroy(delayed[i].obj, 0f); delayed.RemoveAt(i--); }
            while (doomed.Count > 0)
            {
                Object[] batch = doomed.ToArray();
                doomed.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            objects.RemoveAll(g => g.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            switch (o)
            {
                case GameObject g: DestroyTree(g); break;
                case Transform _:
                    o.destroyPending = false;
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    Sleep(c);
                    if (c.awoken) Call(c, c.hooks.OnDestroy);
                    c.go.comps.RemoveAll(k => ReferenceEquals(k, c));
                    c.destroyed = true;
                    break;
                default: o.destroyed = true; break;
            }
        }

        static void DestroyTree(GameObject g)
        {
            if (g.activeInHierarchy) Deactivate(g);
            var tree = new List<GameObject>();
            void Collect(GameObject x) { tree.Add(x); foreach (Transform k in x.transform.kids) Collect(k.go); }
            Collect(g);
            foreach (GameObject x in tree)
                foreach (Component c in x.comps.ToArray())
                {
                    if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
                    if (c.awoken && !c.destroyed) Call(c, c.hooks.OnDestroy);
                }
            g.transform.Attach(null);
            foreach (GameObject x in tree)
            {
                x.destroyed = true;
                foreach (Component c in x.comps) { c.destroyed = true; c.running = false; }
            }
        }

        // Scene change: every root not kept by DontDestroyOnLoad goes, with OnDisable and OnDestroy.
        internal static void UnloadScene()
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parentT == null && !g.keepOnLoad) DestroyNow(g);
            objects.RemoveAll(g => g.destroyed);
            comps.RemoveAll(c => c.destroyed);
        }

        // Everything gone at once, without messages.
        internal static void Clear()
        {
            foreach (GameObject g in objects) g.destroyed = true;
            foreach (Component c in comps) { c.destroyed = true; c.running = false; }
            objects.Clear(); comps.Clear(); delayed.Clear(); doomed.Clear();
            Coroutines.Clear();
        }

        internal static List<T> Find<T>(bool includeInactive) where T : Object
        {
            // Prefab assets (under Host.PrefabRoot) are never found; being inactive, they only need the check here.
            bool Seen(GameObject g) => includeInactive ? !Host.IsAsset(g) : g.activeInHierarchy;
            var found = new List<T>();
            if (typeof(T).IsAssignableFrom(typeof(GameObject)))
                foreach (GameObject g in objects)
                    if (!g.destroyed && Seen(g)) found.Add(g as T);
            // Only GameObjects and components are searched, so a ScriptableObject made with
            // CreateInstance is never found here, though Unity's search returns such loaded
            // instances.
            foreach (Component c in comps)
                if (c is T t && !c.destroyed && Seen(c.go)) found.Add(t);
            return found;
        }
    }
}
