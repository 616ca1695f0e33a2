// Stand-in for the Unity engine (UnityEngine): Texture2D, which keeps real pixels (row 0 at the bottom) and reads and writes PNG/JPG.
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture size must not be negative");
            Allocate(width, height);
        }

        // A new or resized texture starts fully transparent black.
        private void Allocate(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
        }

        public override int width
        {
            get { return m_Width; }
            set { throw new NotSupportedException("Texture2D.width cannot be set; use Resize"); }
        }

        public override int height
        {
            get { return m_Height; }
            set { throw new NotSupportedException("Texture2D.height cannot be set; use Resize"); }
        }

        internal override Color32[] GetPixelBuffer() { return m_Pixels; }

        // All pixels, row by row from the bottom row up.
        public Color[] GetPixels()
        {
            Color[] result = new Color[m_Pixels.Length];
            for (int i = 0; i < m_Pixels.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        // Replaces all pixels; colors holds width * height of them, bottom row first.
        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length < m_Pixels.Length)
                throw new ArgumentException("SetPixels needs " + m_Pixels.Length + " colours, got " + colors.Length);
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = colors[i];
        }

        // The pixels here are already what every reader sees, so there is nothing to upload.
        public void Apply() { }

        // New size; the old pixels are dropped and the texture starts transparent black.
        public bool Resize(int width, int height)
        {
            if (width < 0 || height < 0) return false;
            Allocate(width, height);
            return true;
        }

        // Copies the rectangle (bottom-left origin) of the active RenderTexture to destX/destY of this
        // texture; what falls outside either texture is skipped. With no active RenderTexture the
        // screen is read, and the screen here is never drawn: those pixels read as opaque black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int sx0 = (int)source.x, sy0 = (int)source.y;
            int w = (int)source.width, h = (int)source.height;
            Color32[] src = rt != null ? rt.GetPixelBuffer() : null;
            int srcW = rt != null ? rt.width : Screen.width;
            int srcH = rt != null ? rt.height : Screen.height;
            Color32 blank = new Color32(0, 0, 0, 255);

            for (int y = 0; y < h; y++)
            {
                int sy = sy0 + y, dy = destY + y;
                if (sy < 0 || sy >= srcH || dy < 0 || dy >= m_Height) continue;
                for (int x = 0; x < w; x++)
                {
                    int sx = sx0 + x, dx = destX + x;
                    if (sx < 0 || sx >= srcW || dx < 0 || dx >= m_Width) continue;
                    m_Pixels[dy * m_Width + dx] = src != null ? src[sy * srcW + sx] : blank;
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            ReadPixels(source, destX, destY);
        }

        // Decodes PNG or JPG bytes into this texture, which takes the image's size. False (texture
        // unchanged) when the bytes are no image.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null) return false;

            Allocate(image.Width, image.Height);
            byte[] bytes = image.Data;
            // Image files store the top row first; rows here go bottom up.
            for (int row = 0; row < m_Height; row++)
            {
                int srcRow = m_Height - 1 - row;
                for (int x = 0; x < m_Width; x++)
                {
                    int s = (srcRow * m_Width + x) * 4;
                    m_Pixels[row * m_Width + x] = new Color32(bytes[s], bytes[s + 1], bytes[s + 2], bytes[s + 3]);
                }
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownBytes(), m_Width, m_Height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        // quality 1..100; JPG has no alpha, so transparency is dropped.
        public byte[] EncodeToJPG(int quality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownBytes(), m_Width, m_Height,
                    StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, Mathf.Clamp(quality, 1, 100));
                return stream.ToArray();
            }
        }

        // RGBA bytes with the top row first, as image files are written.
        private byte[] TopDownBytes()
        {
            byte[] bytes = new byte[m_Width * m_Height * 4];
            for (int row = 0; row < m_Height; row++)
            {
                int dstRow = m_Height - 1 - row;
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[row * m_Width + x];
                    int d = (dstRow * m_Width + x) * 4;
                    bytes[d] = c.r;
                    bytes[d + 1] = c.g;
                    bytes[d + 2] = c.b;
                    bytes[d + 3] = c.a;
                }
            }
            return bytes;
        }
    }
}
