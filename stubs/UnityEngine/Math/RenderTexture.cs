// Stand-in for the Unity engine (UnityEngine): RenderTexture, a draw target; nothing draws into it here, but it keeps a pixel buffer that copies (Graphics.Blit, ReadPixels) use.
using System;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private Color32[] m_Pixels;

        // The target that draws go to and ReadPixels reads from; null is the screen.
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            antiAliasing = 1;
            autoGenerateMips = true;
        }

        // Same size and settings as the other texture; the pixels are not copied.
        public RenderTexture(RenderTexture textureToCopy)
        {
            if (textureToCopy == null) throw new ArgumentNullException("textureToCopy");
            m_Width = textureToCopy.width;
            m_Height = textureToCopy.height;
            depth = textureToCopy.depth;
            format = textureToCopy.format;
            antiAliasing = textureToCopy.antiAliasing;
            autoGenerateMips = textureToCopy.autoGenerateMips;
            useMipMap = textureToCopy.useMipMap;
            filterMode = textureToCopy.filterMode;
            wrapMode = textureToCopy.wrapMode;
        }

        public override int width
        {
            get { return m_Width; }
            set { if (value != m_Width) { m_Width = value; m_Pixels = null; } }
        }

        public override int height
        {
            get { return m_Height; }
            set { if (value != m_Height) { m_Height = value; m_Pixels = null; } }
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool useMipMap { get; set; }

        // Makes the pixel buffer (transparent black) if there is none yet.
        public bool Create()
        {
            if (m_Pixels == null) m_Pixels = new Color32[Math.Max(0, m_Width) * Math.Max(0, m_Height)];
            return true;
        }

        // Frees the pixels; the texture is made again, blank, when next used.
        public void Release()
        {
            m_Pixels = null;
        }

        // The contents are no longer needed: the pixels go back to transparent black.
        public void DiscardContents()
        {
            if (m_Pixels != null) Array.Clear(m_Pixels, 0, m_Pixels.Length);
        }

        internal override Color32[] GetPixelBuffer()
        {
            Create();
            return m_Pixels;
        }

        // Takes the source texture's pixels, stretched to this size (for Graphics.Blit and copies).
        // A source without pixels leaves this transparent black.
        internal void CopyFrom(Texture source)
        {
            Create();
            if (source == this) return;
            Color32[] src = source != null ? source.GetPixelBuffer() : null;
            CopyScaled(src, source != null ? source.width : 0, source != null ? source.height : 0, m_Pixels, m_Width, m_Height);
        }
    }
}
