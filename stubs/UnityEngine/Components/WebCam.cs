// Stand-in for the Unity engine (UnityEngine): WebCamTexture, WebCamDevice, UserAuthorization; there is no camera device here, so no device is listed and a texture never plays
using System;

namespace UnityEngine
{
    public enum UserAuthorization
    {
        WebCam = 1
    }

    public struct WebCamDevice
    {
        internal string m_Name;
        internal bool m_IsFrontFacing;

        public string name { get { return m_Name; } }
        public bool isFrontFacing { get { return m_IsFrontFacing; } }
    }

    public class WebCamTexture : Texture
    {
        // The size a camera texture reports before any frame has arrived.
        private const int NoFrameSize = 16;

        public static WebCamDevice[] devices { get { return new WebCamDevice[0]; } }

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.deviceName = deviceName ?? "";
            this.requestedWidth = requestedWidth;
            this.requestedHeight = requestedHeight;
            this.requestedFPS = requestedFPS;
            m_Width = NoFrameSize;
            m_Height = NoFrameSize;
        }

        public string deviceName { get; set; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public float requestedFPS { get; set; }

        public bool isPlaying { get { return false; } }
        public bool didUpdateThisFrame { get { return false; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        // No device means no frames: Play starts nothing.
        public void Play()
        {
        }

        public void Stop()
        {
        }

        // No frame has arrived, so every pixel is transparent black.
        public Color[] GetPixels()
        {
            return new Color[Math.Max(0, width) * Math.Max(0, height)];
        }
    }
}
