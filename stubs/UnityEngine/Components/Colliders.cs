// Stand-in for the Unity engine (UnityEngine): 3D and 2D colliders; they hold their shape in the object's space so the Physics stand-ins can test rays and points against them
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        // World-space box around the collider.
        public Bounds bounds
        {
            // Disabling the collider or deactivating its object does not change this box here,
            // since the getter never consults IsLive; in Unity the bounds of a disabled collider
            // or one on an inactive object come back as an empty box.
            get
            {
                Vector3 min, max;
                WorldBox(out min, out max);
                Bounds b = new Bounds(Vector3.zero, Vector3.zero);
                b.SetMinMax(min, max);
                return b;
            }
        }

        internal bool IsLive
        {
            get { return this != null && m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal virtual void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 p = transform != null ? transform.position : Vector3.zero;
            min = p;
            max = p;
        }

        // Where a ray (unit direction) first enters the shape, at or past its origin.
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void WorldBox(out Vector3 min, out Vector3 max)
        {
            Transform t = transform;
            Vector3 half = size * 0.5f;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            for (int i = 0; i < 8; i++)
            {
                Vector3 local = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 w = t.TransformPoint(local);
                min = new Vector3(Mathf.Min(min.x, w.x), Mathf.Min(min.y, w.y), Mathf.Min(min.z, w.z));
                max = new Vector3(Mathf.Max(max.x, w.x), Mathf.Max(max.y, w.y), Mathf.Max(max.z, w.z));
            }
        }

        // The test runs in the box's own space, so a turned or scaled box is hit exactly.
        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Transform t = transform;
            Vector3 localOrigin = t.InverseTransformPoint(origin);
            Vector3 localStep = t.InverseTransformPoint(origin + direction) - localOrigin;
            Vector3 half = size * 0.5f;
            Vector3 localNormal;
            if (PhysicsMath.RayBox(localOrigin, localStep, center - half, center + half, out distance, out localNormal))
            {
                normal = (t.rotation * localNormal).normalized;
                return true;
            }
            normal = Vector3.zero;
            return false;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Bounds bounds
        {
            get
            {
                List<Vector2> poly = WorldPolygon();
                float z = transform != null ? transform.position.z : 0f;
                if (poly.Count == 0) return new Bounds(new Vector3(0f, 0f, z), Vector3.zero);
                Vector2 min = poly[0], max = poly[0];
                foreach (Vector2 p in poly)
                {
                    min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                    max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
                }
                Bounds b = new Bounds(Vector3.zero, Vector3.zero);
                b.SetMinMax(new Vector3(min.x, min.y, z), new Vector3(max.x, max.y, z));
                return b;
            }
        }

        internal bool IsLive
        {
            get { return this != null && enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        // The outline in the object's space, before the offset.
        internal virtual Vector2[] LocalOutline() { return new Vector2[0]; }

        // The outline in world space (x, y).
        internal List<Vector2> WorldPolygon()
        {
            List<Vector2> result = new List<Vector2>();
            Transform t = transform;
            if (t == null) return result;
            foreach (Vector2 p in LocalOutline())
            {
                Vector3 w = t.TransformPoint(new Vector3(p.x + offset.x, p.y + offset.y, 0f));
                result.Add(new Vector2(w.x, w.y));
            }
            return result;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2[] LocalOutline()
        {
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            return new Vector2[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        private Vector2[] m_Points = new Vector2[0];

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        internal override Vector2[] LocalOutline() { return m_Points; }
    }
}
