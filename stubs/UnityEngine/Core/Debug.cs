// Stand-in for the Unity engine (UnityEngine): Debug (logging to the console; drawing calls draw nothing)
using System;

namespace UnityEngine
{
    /// <summary>Log lines go to Console.Out; warnings start with "Warning: " and errors with "Error: ".</summary>
    public static class Debug
    {
        public static void Log(object message) { Write("", message); }

        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }

        public static void LogWarning(object message) { Write("Warning: ", message); }

        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }

        public static void LogError(object message) { Write("Error: ", message); }

        public static void LogErrorFormat(string format, params object[] args) { Write("Error: ", string.Format(format, args)); }

        public static void LogException(Exception exception) { Write("Error: ", exception); }

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        private static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}
