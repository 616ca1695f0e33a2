// Stand-in for the Unity engine (UnityEngine): Ray, Plane and GeometryUtility (plain geometry).
using System;

namespace UnityEngine
{
    // A half-line from origin along a unit direction.
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
    }

    // The plane of points p with Dot(normal, p) + distance == 0; the normal side is positive.
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = inNormal.normalized;
            m_Distance = d;
        }

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }

        public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }

        // Distance along the ray to the plane. False when the ray runs parallel to the plane or
        // meets it behind its origin (enter is then 0, or the negative distance behind).
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Math.Abs(vdot) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }

    public static class GeometryUtility
    {
        // The six planes (left, right, bottom, top, near, far) of the camera's view, normals inward.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Matrix4x4 m = worldToProjectionMatrix;
            Vector4 row0 = new Vector4(m.m00, m.m01, m.m02, m.m03);
            Vector4 row1 = new Vector4(m.m10, m.m11, m.m12, m.m13);
            Vector4 row2 = new Vector4(m.m20, m.m21, m.m22, m.m23);
            Vector4 row3 = new Vector4(m.m30, m.m31, m.m32, m.m33);
            return new Plane[]
            {
                PlaneFrom(row3 + row0),
                PlaneFrom(row3 - row0),
                PlaneFrom(row3 + row1),
                PlaneFrom(row3 - row1),
                PlaneFrom(row3 + row2),
                PlaneFrom(row3 - row2),
            };
        }

        private static Plane PlaneFrom(Vector4 v)
        {
            Vector3 n = new Vector3(v.x, v.y, v.z);
            float length = n.magnitude;
            if (length < 1e-12f) return new Plane(Vector3.zero, 0f);
            return new Plane(n / length, v.w / length);
        }

        // False only when the box lies wholly on the outer side of some plane.
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float reach = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (p.GetDistanceToPoint(c) + reach < 0f) return false;
            }
            return true;
        }
    }
}
