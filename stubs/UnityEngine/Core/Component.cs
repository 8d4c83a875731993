// Stand-in for UnityEngine.Component and Behaviour: not the engine; only what the game calls.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal World.Hooks hooks;
        // awoken: Awake ran. running: live in an active object (and, for a Behaviour, enabled; OnEnable ran).
        internal bool awoken, started, running;

        // A destroyed component throws on access, as in Unity.
        GameObject Live => destroyed ? throw new MissingReferenceException(GetType().Name + " is destroyed") : go;
        public GameObject gameObject => Live;
        public Transform transform => Live?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => Live.GetComponent<T>();
        public T[] GetComponents<T>() => Live.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Live.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Live.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => Live.GetComponentInParent<T>(includeInactive);
    }

    public class MissingReferenceException : System.Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        // Gates Start, Update, FixedUpdate and LateUpdate; switching calls OnEnable / OnDisable.
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; World.EnabledChanged(this); }
        }
    }
}
