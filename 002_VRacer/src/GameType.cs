/// <summary>
/// Lists kinds of game session; Quick is an alias sharing QuickRace's value 0.
/// </summary>
public enum GameType
{
    QuickRace,
    Career,
    MultiPlayer,
    WeeklyChallenge,
    Training,
    Quick = QuickRace,
}
