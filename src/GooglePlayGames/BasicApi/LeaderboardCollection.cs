/*
 * Leaderboard collection choices are numbered from 1, so a zero default matches no member.
 */
namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }
}
