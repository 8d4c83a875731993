// Stand-in for UnityEngine.GameObject: not the engine; only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool selfActive = true, keepOnLoad;
        string tagName = "Untagged";

        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            World.objects.Add(this);
            if (components != null) foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        /// <summary>
        /// Any string is taken as the tag here. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        public bool CompareTag(string tag) => tagName == tag;

        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transform.parentT == null || transform.parentT.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (selfActive == value || destroyed) return;
            bool was = activeInHierarchy;
            selfActive = value;
            World.ActivityChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            c.hooks = World.HooksOf(c.GetType());
            comps.Add(c);
            World.comps.Add(c);
        }

        // Unity swaps the Transform for a RectTransform when one is added.
        internal void UseRectTransform()
        {
            if (transform is RectTransform) return;
            var rt = new RectTransform();
            rt.TakeOver(transform);
            transform.destroyed = true;
            comps[0] = rt;
            rt.go = this;
            rt.hooks = World.HooksOf(typeof(RectTransform));
            rt.awoken = transform.awoken; rt.running = transform.running;
            World.comps.Add(rt);
            transform = rt;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) { UseRectTransform(); return transform; }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Cloner.Create(type);
            Attach(c);
            if (activeInHierarchy) World.Wake(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in comps) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in comps) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        // Depth first from this object; inactive objects only when asked for.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = new List<T>();
            Collect(this, includeInactive, all, true);
            return all.Count > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var all = new List<T>();
            Collect(this, includeInactive, all, false);
            return all.ToArray();
        }
        static bool Collect<T>(GameObject g, bool includeInactive, List<T> into, bool firstOnly)
        {
            if (!includeInactive && !g.activeInHierarchy) return false;
            foreach (Component c in g.comps)
                if (c is T t && !c.destroyed) { into.Add(t); if (firstOnly) return true; }
            foreach (Transform k in g.transform.kids)
                if (Collect(k.go, includeInactive, into, firstOnly)) return true;
            return false;
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                T found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        // Active objects only, as Unity.
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag just finds nothing here. Unity throws for a tag that is not
            // defined.
            foreach (GameObject g in World.objects) if (!g.destroyed && g.tagName == tag && g.activeInHierarchy) return g;
            return null;
        }
        /// <summary>
        /// A name containing '/' is compared whole against each object's name here. Unity reads it
        /// as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in World.objects) if (!g.destroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }
}
