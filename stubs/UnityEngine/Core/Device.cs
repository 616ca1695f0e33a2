// Stand-in for the Unity engine (UnityEngine): Screen, SystemInfo, Handheld, QualitySettings (plain values of a device that draws nothing)
using System;

namespace UnityEngine
{
    /// <summary>The screen's size in pixels and its dpi; the setters are stand-in only (the start and tests set them).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;

        public static float dpi { get; set; } = 320f;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }

        /// <summary>Memory in megabytes.</summary>
        public static int systemMemorySize { get { return 4096; } }

        /// <summary>Nothing is drawn here, so there is no graphics device.</summary>
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType { get { return UnityEngine.Rendering.GraphicsDeviceType.Null; } }
    }

    public static class Handheld
    {
        /// <summary>There is nothing to vibrate; the call is noted on the console.</summary>
        public static void Vibrate()
        {
            Console.Out.WriteLine("Handheld.Vibrate");
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
