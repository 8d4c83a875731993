// Stand-in for Unity's Rigidbody, ForceMode and RigidbodyConstraints: not the engine; only what the game calls.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotation = 112
    }

    // No gravity and no contacts: the ground is flat; the body moves by its velocity each fixed step.
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: linearVelocity += force / m * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: linearVelocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: linearVelocity += force / m; break;
                default: linearVelocity += force; break;
            }
        }

        void FixedUpdate()
        {
            if (isKinematic) return;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) linearVelocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) linearVelocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) linearVelocity.z = 0f;
            if (linearVelocity.sqrMagnitude > 0f) transform.position += linearVelocity * Time.fixedDeltaTime;
        }
    }
}
