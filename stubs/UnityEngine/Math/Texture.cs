// Stand-in for the Unity engine (UnityEngine): Texture, the base of all textures, and the texture enums.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
    }

    // Size and sampling settings. A texture that holds pixels hands them out through
    // GetPixelBuffer, which is what a copy between textures (Graphics.Blit, ReadPixels) reads.
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        // The pixels, width * height of them, row 0 at the bottom; null when the texture has none
        // (nothing is ever drawn into it here). Callers must not change the array they get.
        internal virtual Color32[] GetPixelBuffer() { return null; }

        // Copies pixels laid out as GetPixelBuffer gives them into dest (destWidth x destHeight),
        // stretched by nearest pixel when the sizes differ. A null source clears dest.
        internal static void CopyScaled(Color32[] source, int sourceWidth, int sourceHeight, Color32[] dest, int destWidth, int destHeight)
        {
            if (dest == null) return;
            if (source == null || sourceWidth <= 0 || sourceHeight <= 0)
            {
                Array.Clear(dest, 0, dest.Length);
                return;
            }
            if (sourceWidth == destWidth && sourceHeight == destHeight)
            {
                Array.Copy(source, dest, Math.Min(source.Length, dest.Length));
                return;
            }
            for (int y = 0; y < destHeight; y++)
            {
                int sy = Math.Min(sourceHeight - 1, (int)((y + 0.5f) * sourceHeight / destHeight));
                for (int x = 0; x < destWidth; x++)
                {
                    int sx = Math.Min(sourceWidth - 1, (int)((x + 0.5f) * sourceWidth / destWidth));
                    dest[y * destWidth + x] = source[sy * sourceWidth + sx];
                }
            }
        }
    }
}
