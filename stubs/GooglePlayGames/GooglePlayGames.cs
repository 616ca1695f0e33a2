// Stand-in for the rest of the Google Play Games plug-in (GooglePlayGames and its namespaces): no Play Games service here; plain types with the members called.
namespace GooglePlayGames
{
    /// <summary>Gives out the tokens of the signed-in player. No implementation exists here.</summary>
    public interface TokenClient
    {
    }

    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_instance;

        /// <summary>Makes the Play Games platform the active one: here, only creates it.</summary>
        public static PlayGamesPlatform Activate()
        {
            if (s_instance == null)
            {
                s_instance = new PlayGamesPlatform();
            }
            return s_instance;
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    /// <summary>The plug-in's helpers; none is called.</summary>
    public static class Misc
    {
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
    }

    public enum ResponseStatus
    {
    }

    public struct PlayGamesClientConfiguration
    {
    }

    public class PlayerStats
    {
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration
    {
    }
}
