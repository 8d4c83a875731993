// Stand-in for UnityEngine.AI and Unity.AI.Navigation: not the real package; only what the game calls.
// The ground is taken as flat and open: agents walk straight lines on the XZ plane.
using UnityEngine;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // Every point is on the mesh, so the nearest mesh point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
        // Nothing stands in the way: false, and the hit is the target.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition };
            return false;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance;
        public bool updateRotation = true;
        public bool updateUpAxis = true;
        public bool isStopped;
        private Vector3 target;
        private bool moving;
        private Vector3 currentVelocity;

        public Vector3 velocity { get { return currentVelocity; } set { currentVelocity = value; } }
        public bool pathPending => false;
        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            this.target = target; moving = true;
            return true;
        }
        public void ResetPath() { moving = false; }
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            moving = false; currentVelocity = Vector3.zero;
            return true;
        }

        private static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        private void OnDisable() { moving = false; currentVelocity = Vector3.zero; }

        // Straight toward the destination at speed; it stops within stoppingDistance.
        private void Update()
        {
            if (!moving || isStopped) { currentVelocity = Vector3.zero; return; }
            Vector3 pos = transform.position;
            Vector3 to = Flat(target - pos);
            float dist = to.magnitude, step = speed * Time.deltaTime;
            if (dist <= Mathf.Max(stoppingDistance, 0.0001f)) { moving = false; currentVelocity = Vector3.zero; return; }
            if (step <= 0f) return;
            Vector3 dir = to / dist;
            if (dist - step <= stoppingDistance)
            {
                float d = dist - stoppingDistance;
                transform.position = pos + dir * d;
                moving = false; currentVelocity = Vector3.zero;
                return;
            }
            transform.position = pos + dir * step;
            currentVelocity = dir * speed;
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
        // Flat open ground: nothing to bake.
        public void BuildNavMesh() { }
    }
}
