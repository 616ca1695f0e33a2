// Stand-in for the Unity engine (UnityEngine): Graphics and GL; nothing is drawn, but a Blit copies pixels into a RenderTexture and a clear empties the active one
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        // Copies the source's pixels (stretched) into the target; the material's shader is not run.
        // A null target is the screen, which keeps no pixels here.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest != null) dest.CopyFrom(source);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            Blit(source, dest);
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder)
        {
        }
    }

    public static class GL
    {
        // Fills the active RenderTexture with the colour when clearColor is set; depth is not kept here.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            RenderTexture target = RenderTexture.active;
            if (!clearColor || target == null) return;
            Color32[] pixels = target.GetPixelBuffer();
            Color32 fill = backgroundColor;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
        }

        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }

        public static void MultMatrix(Matrix4x4 m)
        {
        }
    }
}
