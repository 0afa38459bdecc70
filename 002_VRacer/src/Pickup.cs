/// <summary>
/// Lists pickup and weapon items; None is value 0, the enum's default.
/// </summary>
public enum Pickup
{
    None,
    Turbo,
    Shield,
    Missile,
    Mine,
    RandomWeapon,
    Wall,
    HomingMissile,
    AutoTurbo,
    EMP,
    KillerDrone,
    Laser,
    MachineGun,
    Gate,
    Spawner,
    NeonDrone,
    NeonCoin
}
