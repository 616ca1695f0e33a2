// Stand-in for the Unity engine (UnityEngine): Physics and RaycastHit with no physics engine: rays, box casts and overlaps are tested against the enabled BoxColliders in the world
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        /// <summary>
        /// The distance is held but not exposed, unlike Unity's RaycastHit, which has a public
        /// distance property.
        /// </summary>
        internal float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
    }

    public static class Physics
    {
        // Every layer but "Ignore Raycast" (layer 2).
        private const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(ray.origin, ray.direction, maxDistance, layerMask, null);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// The hits come sorted nearest first, while Unity gives them in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask, null).ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(origin, direction, maxDistance, layerMask, null), results);
        }

        // The box is swept along the direction; a collider the box already overlaps at the start is not reported.
        // The sweep treats the box and each collider as boxes along the world axes.
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(center, direction, maxDistance, layerMask, AxisExtents(halfExtents, orientation));
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(center, direction, maxDistance, layerMask, AxisExtents(halfExtents, orientation)), results);
        }

        /// <summary>
        /// Unlike Unity, this takes no orientation or layer mask, and it skips colliders on layer
        /// 2, where Unity's default mask covers all layers; each collider is tested by its world
        /// box.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results)
        {
            Vector3 qmin = center - halfExtents, qmax = center + halfExtents;
            int count = 0;
            foreach (Collider c in LiveColliders(DefaultRaycastLayers))
            {
                if (results == null || count >= results.Length) break;
                Vector3 min, max;
                c.WorldBox(out min, out max);
                if (min.x <= qmax.x && max.x >= qmin.x && min.y <= qmax.y && max.y >= qmin.y && min.z <= qmax.z && max.z >= qmin.z)
                    results[count++] = c;
            }
            return count;
        }

        /// <summary>
        /// Each collider is tested by its world box rather than its shape, and layer 2 is skipped,
        /// where Unity's default mask covers all layers.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            List<Collider> found = new List<Collider>();
            foreach (Collider c in LiveColliders(DefaultRaycastLayers))
            {
                Vector3 min, max;
                c.WorldBox(out min, out max);
                Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
                if ((closest - position).sqrMagnitude <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        private static IEnumerable<Collider> LiveColliders(int layerMask)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.IsLive) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                yield return c;
            }
        }

        // The size of a turned box measured along the world axes.
        private static Vector3 AxisExtents(Vector3 halfExtents, Quaternion orientation)
        {
            Vector3 ax = orientation * new Vector3(halfExtents.x, 0f, 0f);
            Vector3 ay = orientation * new Vector3(0f, halfExtents.y, 0f);
            Vector3 az = orientation * new Vector3(0f, 0f, halfExtents.z);
            return new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
        }

        // Hits nearest first. With no box the ray meets each collider's own shape; with a box, each
        // collider's world box grown by the box's extents.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Vector3? boxExtents)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude <= 0f || maxDistance < 0f) return hits;
            Vector3 dir = direction.normalized;
            foreach (Collider c in LiveColliders(layerMask))
            {
                float distance;
                Vector3 normal;
                bool hit;
                if (boxExtents.HasValue)
                {
                    Vector3 min, max;
                    c.WorldBox(out min, out max);
                    hit = PhysicsMath.RayBox(origin, dir, min - boxExtents.Value, max + boxExtents.Value, out distance, out normal);
                }
                else
                {
                    hit = c.Raycast(origin, dir, out distance, out normal);
                }
                if (!hit || distance > maxDistance) continue;
                RaycastHit h = new RaycastHit();
                h.m_Collider = c;
                h.m_Distance = distance;
                h.m_Normal = normal;
                h.m_Point = boxExtents.HasValue ? ClosestOnBox(c, origin + dir * distance) : origin + dir * distance;
                hits.Add(h);
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        private static Vector3 ClosestOnBox(Collider c, Vector3 p)
        {
            Vector3 min, max;
            c.WorldBox(out min, out max);
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            if (results == null) return 0;
            int count = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < count; i++) results[i] = hits[i];
            return count;
        }
    }

    internal static class PhysicsMath
    {
        // Slab test of the ray origin + s * step against a box along the axes. Gives the s at which the
        // ray enters and the face it enters through; a ray that starts inside the box does not hit it.
        internal static bool RayBox(Vector3 origin, Vector3 step, Vector3 min, Vector3 max, out float enter, out Vector3 normal)
        {
            enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = step[axis], lo = min[axis], hi = max[axis];
                if (Mathf.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = Vector3.zero;
                    normal[axis] = sign;
                }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            return enter >= 0f && !float.IsInfinity(enter);
        }
    }
}
