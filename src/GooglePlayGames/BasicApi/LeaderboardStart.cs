/*
 * Where a leaderboard listing begins, top scores or around the player; values start at 1.
 */
namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2
    }
}
