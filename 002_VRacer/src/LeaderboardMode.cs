/// <summary>
/// Chooses whether a leaderboard ranks by time, score or speed.
/// </summary>
public enum LeaderboardMode
{
    Time,
    Score,
    Speed
}
