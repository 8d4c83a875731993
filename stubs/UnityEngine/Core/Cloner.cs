// Stand-in for the engine's Instantiate copy: not the engine; only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // A new instance of each object (so field initializers run), then the fields copied: for classes of
    // this stand-in assembly all instance fields, for game classes the public and [SerializeField] ones
    // of a type Unity serializes; never [NonSerialized]. [Serializable] values, arrays and List<> are
    // copied deeply; references into the cloned tree point at the clones, others stay.
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var pairs = new List<(Component from, Component to)>();
            GameObject root = Build(src, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            root.name = src.name + "(Clone)";

            Transform t = root.transform, st = src.transform;
            t.Attach(parent);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
            else if (parent == null || worldSpace) { t.position = st.position; t.rotation = st.rotation; }
            if (root.activeInHierarchy) World.Activate(root);
            return (Object)map[original];
        }

        // The tree with its components, all asleep until the copy is done.
        static GameObject Build(GameObject s, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(s.name) { tag = s.tag, layer = s.layer, selfActive = s.selfActive };
            Transform st = s.transform, t = g.transform;
            if (st is RectTransform srt) { g.UseRectTransform(); ((RectTransform)g.transform).CopyRect(srt); t = g.transform; }
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            map[s] = g; map[st] = t;
            foreach (Component c in s.comps)
            {
                if (c is Transform || c.destroyed) continue;
                var k = (Component)Create(c.GetType());
                g.Attach(k);
                if (c is Behaviour b) ((Behaviour)k).on = b.on;
                map[c] = k;
                pairs.Add((c, k));
            }
            foreach (Transform kid in st.kids) Build(kid.go, map, pairs).transform.Attach(t);
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && !IsCore(t); t = t.BaseType)
                foreach (FieldInfo f in FieldsOf(t)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        // Base classes of the stand-in whose state Build copies itself.
        internal static bool IsCore(Type t) =>
            t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) ||
            t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) ||
            t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);

        static FieldInfo[] FieldsOf(Type t)
        {
            if (fieldCache.TryGetValue(t, out FieldInfo[] fs)) return fs;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var list = new List<FieldInfo>();
            foreach (FieldInfo f in t.GetFields(flags))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (t.Assembly == stubs || IsSerializedField(f)) list.Add(f);
            }
            return fieldCache[t] = list.ToArray();
        }

        // What Unity's serializer keeps of a game class.
        internal static bool IsSerializedField(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);

        internal static bool IsSerializableType(Type t)
        {
            // Arrays and lists whose elements are themselves arrays or lists count as serializable
            // here, unlike Unity, which skips nested containers such as List<List<T>> or jagged
            // arrays unless they are wrapped in a serializable class.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType && t.IsValueType && Nullable.GetUnderlyingType(t) != null) return false;
            return IsUserSerializable(t) || t.IsValueType && t.Assembly == stubs;
        }

        static bool IsUserSerializable(Type t) =>
            t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly &&
            !(t.Namespace ?? "").StartsWith("System");

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate d) return Retarget(d, map);
            if (v is Array a && a.Rank == 1)
            {
                Array c = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = c;
                for (int i = 0; i < a.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map), i);
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var c = (IList)Activator.CreateInstance(t, src.Count);
                map[v] = c;
                foreach (object e in src) c.Add(CopyValue(e, map));
                return c;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == typeof(object).Assembly) return v;
                object b = RuntimeHelpers.GetObjectValue(v);
                CopyFields(v, b, map);
                return b;
            }
            // Through the map, an object reached twice in the tree is copied once and stays shared
            // in the clone, and a null field stays null. Unity's serializer gives each field that
            // holds a [Serializable] class its own copy, and gives a null one a new default
            // instance.
            if (IsUserSerializable(t))
            {
                object c = Create(t);
                map[v] = c;
                CopyFields(v, c, map);
                return c;
            }
            return v; // other classes are shared
        }

        // A delegate bound to an object of the tree is bound to its clone.
        static Delegate Retarget(Delegate d, Dictionary<object, object> map)
        {
            Delegate[] calls = d.GetInvocationList();
            if (calls.Length > 1)
            {
                Delegate r = null;
                foreach (Delegate c in calls) r = Delegate.Combine(r, Retarget(c, map));
                return r;
            }
            return d.Target != null && map.TryGetValue(d.Target, out object nt) ? Delegate.CreateDelegate(d.GetType(), nt, d.Method) : d;
        }
    }
}
