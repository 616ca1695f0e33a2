// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): WWW and UnityWebRequest; there is no network here, so every request ends with an error
using System;

namespace UnityEngine
{
    /// <summary>A download that fails at once: there is no network in the stand-in.</summary>
    public class WWW : CustomYieldInstruction
    {
        public WWW(string url) { }

        public string error { get { return UnityEngine.Networking.UnityWebRequest.NoNetworkError; } }

        public override bool keepWaiting { get { return false; } }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        internal const string NoNetworkError = "Cannot resolve destination host";

        private AsyncOperation m_Operation;

        private UnityWebRequest() { }

        /// <summary>Seconds before the request gives up; 0 means no limit.</summary>
        public int timeout { get; set; }

        /// <summary>Null until the request was sent; then the error (there is no network here).</summary>
        public string error { get { return m_Operation != null ? NoNetworkError : null; } }

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc)
        {
            return new UnityWebRequest();
        }

        /// <summary>Sends the request; it is done at once, with an error.</summary>
        public AsyncOperation Send()
        {
            if (m_Operation == null)
            {
                m_Operation = new AsyncOperation();
                m_Operation.Complete();
            }
            return m_Operation;
        }
    }
}
