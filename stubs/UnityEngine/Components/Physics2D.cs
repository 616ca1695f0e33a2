// Stand-in for the Unity engine (UnityEngine): Physics2D and RaycastHit2D with no physics engine: rays and overlaps are tested against the outlines of the enabled 2D colliders in the world
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit2D converts to bool (true when it has a collider) and exposes distance,
    /// normal and fraction; here only collider and point are public, so a miss is told by a null
    /// collider.
    /// </summary>
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal float m_Distance;

        public Collider2D collider { get { return m_Collider; } }
        public Vector2 point { get { return m_Point; } }
    }

    public static class Physics2D
    {
        // Every layer but "Ignore Raycast" (layer 2).
        private const int DefaultRaycastLayers = ~(1 << 2);

        // A ray that starts inside a collider hits it at once (distance 0), so a ray cast into the
        // screen, whose direction has no x or y, finds the colliders under its origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, distance, layerMask).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in LiveColliders(layerMask))
            {
                if (Contains(c.WorldPolygon(), point)) return c;
            }
            return null;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in LiveColliders(layerMask))
            {
                List<Vector2> poly = c.WorldPolygon();
                if (Contains(poly, point)) return c;
                for (int i = 0; i < poly.Count; i++)
                {
                    if (DistanceToSegment(point, poly[i], poly[(i + 1) % poly.Count]) <= radius) return c;
                }
            }
            return null;
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Quaternion rot = Quaternion.Euler(0f, 0f, angle);
            float hx = size.x * 0.5f, hy = size.y * 0.5f;
            List<Vector2> box = new List<Vector2>();
            foreach (Vector2 corner in new Vector2[] { new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy) })
            {
                Vector3 r = rot * new Vector3(corner.x, corner.y, 0f);
                box.Add(new Vector2(point.x + r.x, point.y + r.y));
            }
            foreach (Collider2D c in LiveColliders(layerMask))
            {
                if (PolygonsOverlap(box, c.WorldPolygon())) return c;
            }
            return null;
        }

        // Colliders nearest the camera (smallest z) come first among those at the same point.
        private static List<Collider2D> LiveColliders(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.IsLive) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                list.Add(c);
            }
            list.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
            return list;
        }

        private static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            bool moves = direction.sqrMagnitude > 0f && distance > 0f;
            Vector2 dir = moves ? direction.normalized : Vector2.zero;
            foreach (Collider2D c in LiveColliders(layerMask))
            {
                List<Vector2> poly = c.WorldPolygon();
                if (poly.Count < 3) continue;
                if (Contains(poly, origin))
                {
                    hits.Add(MakeHit(c, origin, 0f));
                    continue;
                }
                if (!moves) continue;
                float best = float.PositiveInfinity;
                for (int i = 0; i < poly.Count; i++)
                {
                    float t;
                    if (RaySegment(origin, dir, poly[i], poly[(i + 1) % poly.Count], out t) && t < best) best = t;
                }
                if (best <= distance) hits.Add(MakeHit(c, origin + dir * best, best));
            }
            // A stable sort keeps the nearest-the-camera order among hits at the same distance.
            List<RaycastHit2D> sorted = new List<RaycastHit2D>();
            foreach (RaycastHit2D h in hits)
            {
                int at = sorted.Count;
                while (at > 0 && sorted[at - 1].m_Distance > h.m_Distance) at--;
                sorted.Insert(at, h);
            }
            return sorted;
        }

        private static RaycastHit2D MakeHit(Collider2D c, Vector2 point, float distance)
        {
            RaycastHit2D h = new RaycastHit2D();
            h.m_Collider = c;
            h.m_Point = point;
            h.m_Distance = distance;
            return h;
        }

        // Even-odd test; a point on the edge counts as inside.
        private static bool Contains(List<Vector2> poly, Vector2 p)
        {
            if (poly.Count < 3) return false;
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if (DistanceToSegment(p, a, b) < 1e-6f) return true;
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        private static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2) : 0f;
            return (p - (a + ab * t)).magnitude;
        }

        // Distance along the ray (unit direction) to the segment, if they meet.
        private static bool RaySegment(Vector2 origin, Vector2 dir, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 e = b - a;
            float denom = Cross(dir, e);
            if (Mathf.Abs(denom) < 1e-12f) return false;
            Vector2 ao = a - origin;
            t = Cross(ao, e) / denom;
            float u = Cross(ao, dir) / denom;
            return t >= 0f && u >= 0f && u <= 1f;
        }

        private static bool SegmentsCross(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
        {
            Vector2 r = a2 - a1, s = b2 - b1;
            float denom = Cross(r, s);
            if (Mathf.Abs(denom) < 1e-12f) return false;
            Vector2 d = b1 - a1;
            float t = Cross(d, s) / denom, u = Cross(d, r) / denom;
            return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
        }

        private static bool PolygonsOverlap(List<Vector2> a, List<Vector2> b)
        {
            if (a.Count < 3 || b.Count < 3) return false;
            if (Contains(b, a[0]) || Contains(a, b[0])) return true;
            for (int i = 0; i < a.Count; i++)
                for (int j = 0; j < b.Count; j++)
                    if (SegmentsCross(a[i], a[(i + 1) % a.Count], b[j], b[(j + 1) % b.Count])) return true;
            return false;
        }

        private static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
    }
}
