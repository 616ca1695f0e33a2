// Stand-in for the Unity engine (UnityEngine): Rigidbody, Rigidbody2D, SpringJoint2D, Collision2D with no simulation: forces change the held velocity and nothing moves by itself
using System;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public class Rigidbody : Component
    {
        private const float Mass = 1f;

        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float drag { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        // A force acts over one physics step; an impulse or velocity change acts at once.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += VelocityDelta(force, mode);
        }

        // Nothing here turns a body, so a torque changes nothing.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
        }

        // Pushes away from the explosion point, which is lowered by upwardsModifier so bodies are also
        // thrown up; the push fades to nothing at the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            Vector3 from = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
            Vector3 away = position - from;
            float dist = (position - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            Vector3 dir = away.sqrMagnitude > 0f ? away.normalized : Vector3.up;
            AddForce(dir * (explosionForce * falloff), mode);
        }

        private static Vector3 VelocityDelta(Vector3 amount, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return amount / Mass;
                case ForceMode.VelocityChange: return amount;
                case ForceMode.Acceleration: return amount * Time.fixedDeltaTime;
                default: return amount / Mass * Time.fixedDeltaTime;
            }
        }
    }

    public class Rigidbody2D : Component
    {
        private const float Mass = 1f;

        public Vector2 velocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;

        public void AddForce(Vector2 force)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            velocity += force / Mass * Time.fixedDeltaTime;
        }

        // Nothing is simulated, so a body has no motion to put to rest.
        public void Sleep()
        {
        }
    }

    public class SpringJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public float distance { get; set; } = 1f;
    }

    public class Collision2D
    {
        internal Collider2D m_Collider;

        public Collider2D collider { get { return m_Collider; } }
    }
}
