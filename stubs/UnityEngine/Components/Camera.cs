// Stand-in for the Unity engine (UnityEngine): Camera, which draws nothing but maps screen, viewport and world points with real math
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private const float NearClip = 0.3f;
        private const float FarClip = 1000f;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        // The camera tagged MainCamera that is enabled and active; failing that, the first enabled active camera.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                {
                    if (!cam.isActiveAndEnabled) continue;
                    if (cam.gameObject.CompareTag("MainCamera")) return cam;
                    if (first == null) first = cam;
                }
                return first;
            }
        }

        private float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect { get { return new Rect(0f, 0f, PixelWidth, PixelHeight); } }

        public float aspect
        {
            get
            {
                float h = PixelHeight;
                return h > 0f ? PixelWidth / h : 1f;
            }
        }

        public void Render()
        {
            // Nothing is drawn here.
        }

        // Half the height of the view at the given distance in front of the camera.
        private float HalfHeightAt(float distance)
        {
            if (orthographic) return orthographicSize;
            return distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        private Vector3 CameraPosition { get { return transform.position; } }
        private Quaternion CameraRotation { get { return transform.rotation; } }

        // Viewport point (x, y in 0..1, z = distance along the view direction) to world.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return CameraPosition + CameraRotation * local;
        }

        // World point to viewport (x, y in 0..1, z = distance along the view direction).
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(CameraRotation) * (position - CameraPosition);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            float x = halfW != 0f ? local.x / (2f * halfW) + 0.5f : 0.5f;
            float y = halfH != 0f ? local.y / (2f * halfH) + 0.5f : 0.5f;
            return new Vector3(x, y, local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * PixelWidth, position.y * PixelHeight, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        // A ray from the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewport(position);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, NearClip));
            Vector3 direction;
            if (orthographic)
            {
                direction = CameraRotation * Vector3.forward;
            }
            else
            {
                Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, 1f));
                direction = far - CameraPosition;
            }
            return new Ray(near, direction.normalized);
        }

        private Vector3 ScreenToViewport(Vector3 position)
        {
            float w = PixelWidth, h = PixelHeight;
            return new Vector3(w > 0f ? position.x / w : 0f, h > 0f ? position.y / h : 0f, position.z);
        }

        // World to camera space: the camera looks down its negative z there, as the engine's shaders expect.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flipZ = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f));
                return flipZ * Matrix4x4.TRS(CameraPosition, CameraRotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float halfH = orthographicSize, halfW = halfH * aspect;
                    return Matrix4x4.Ortho(-halfW, halfW, -halfH, halfH, NearClip, FarClip);
                }
                float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                Matrix4x4 m = Matrix4x4.zero;
                m.m00 = f / aspect;
                m.m11 = f;
                m.m22 = -(FarClip + NearClip) / (FarClip - NearClip);
                m.m23 = -2f * FarClip * NearClip / (FarClip - NearClip);
                m.m32 = -1f;
                return m;
            }
        }
    }
}
