// Stand-in for the Unity engine (UnityEngine, UnityEngine.SocialPlatforms): Social.localUser; there is no sign-in service here, so authentication fails
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static readonly ILocalUser s_LocalUser = new LocalUserWithoutService();

        public static ILocalUser localUser { get { return s_LocalUser; } }

        private sealed class LocalUserWithoutService : ILocalUser
        {
            public string userName { get { return ""; } }
            public string id { get { return "0"; } }
            public bool underage { get { return false; } }
            public bool authenticated { get { return false; } }

            /// <summary>Answers at once that authentication failed.</summary>
            public void Authenticate(Action<bool> callback)
            {
                if (callback != null) callback(false);
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        string userName { get; }
        string id { get; }
        bool underage { get; }
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}
