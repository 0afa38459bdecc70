/// <summary>
/// Names the spoken announcements ISoundManager can play; Medal_Gold, Medal_Silver and Medal_Bronze
/// are aliases sharing the values of GoldMedal, SilverMedal and BronzeMedal.
/// </summary>
public enum AnnounceEvent
{
    Go,
    FinalLap,
    PerfectLap,
    EndOfRace,
    Shield, Turbo, Mine, Missile, HomingMissile, HomingMissileEngaged, HomingMissileEngaging, None, KillerDrone,
    EMP, EnergyLow, EnergyCritical, Laser, Gate, Wall, EndOfNeonRunner, EndOfSurvivor,
    NewRank, NewAchievement, GoldMedal, SilverMedal, BronzeMedal,
    EndOfEliminator, EndOfEliminatorLose,
    Medal_Gold = GoldMedal, Medal_Silver = SilverMedal, Medal_Bronze = BronzeMedal,
}
