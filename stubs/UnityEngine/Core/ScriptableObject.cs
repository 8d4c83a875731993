// Stand-in for UnityEngine.ScriptableObject: not the engine; only what the game calls.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        // Awake and OnEnable run on creation, as in Unity.
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Cloner.Create(type);
            World.Hooks h = World.HooksOf(type);
            World.Call(so, h.Awake);
            World.Call(so, h.OnEnable);
            return so;
        }
    }
}
