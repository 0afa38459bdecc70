/// <summary>
/// Names in-game effect events, such as collisions, weapon launches and explosions, that
/// ISoundManager can play.
/// </summary>
public enum InGameFxEvent
{
    WallCollision,
    EMP,
    EyeGun,
    FireworksExplosion,
    FireworksLaunch,
    HomingMissile,
    MineDrop,
    MineExplosion,
    MissileLaunch,
    MissileExplosion,
    RefillEnergy,
    Turbo,
    GroundCollision,
    BikeCollision
}
