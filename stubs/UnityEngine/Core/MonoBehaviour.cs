// Stand-in for UnityEngine.MonoBehaviour: not the engine; only what the game calls.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Runs the routine to its first yield at once; it then goes on each frame after Update,
        // also while this behaviour is disabled, until its object is deactivated or destroyed.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new System.NullReferenceException("routine is null");
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => ReferenceEquals(c, routine));
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }
}
