// Stand-in for UnityEngine.Component and Behaviour: not the engine; only what the game calls.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal World.Hooks hooks;
        // awoken: Awake ran. running: live in an active object (and, for a Behaviour, enabled; OnEnable ran).
        internal bool awoken, started, running;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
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
