/*
 * Leaderboard time windows (daily, weekly, all time) are numbered 1 to 3, leaving 0 unnamed.
 */
namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }
}
