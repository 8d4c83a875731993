// Stand-in for Unity's Collider, BoxCollider and CharacterController: not the engine; only what the game calls.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // The world box: axis-aligned, around the local box turned and scaled by the transform.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale;
                Quaternion r = t.rotation;
                Vector3 c = t.position + r * Vector3.Scale(LocalCenter, s);
                Vector3 h = Vector3.Scale(LocalSize, s) * 0.5f;
                Vector3 ax = r * new Vector3(h.x, 0f, 0f), ay = r * new Vector3(0f, h.y, 0f), az = r * new Vector3(0f, 0f, h.z);
                Vector3 e = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(c, e * 2f);
            }
        }

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center = Vector3.zero;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    // Only switched off and on around a teleport; it takes no part in overlaps.
    public class CharacterController : Collider
    {
    }
}
