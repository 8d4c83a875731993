// Stand-in for UnityEngine.Object: not the engine; only what the game calls.
using System;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }
    public enum FindObjectsSortMode { None = 0 }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool destroyed, destroyPending;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        // A destroyed object compares equal to null, as in Unity.
        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            return la && lb ? ReferenceEquals(a, b) : la == lb;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other == null ? !Alive(this) : other is Object o && this == o;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // Destroyed at the end of the frame, or once `t` seconds of game time have passed.
        public static void Destroy(Object obj) => World.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => World.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.gameObject;
            // A child marks its root as kept here, whereas Unity logs a warning and keeps nothing
            // unless the object is a root.
            if (Alive(g)) g.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, true, position, rotation);

        // Objects in the scenes; inactive ones only when asked for.
        public static T[] FindObjectsByType<T>() where T : Object => World.Find<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => World.Find<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            World.Find<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            var all = World.Find<T>(findObjectsInactive == FindObjectsInactive.Include);
            return all.Count > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
    }
}
