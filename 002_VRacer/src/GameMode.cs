/// <summary>
/// Lists race modes; Unused3, Unused4 and Unused6 keep later members at their values, so FreeForAll
/// stays 5.
/// </summary>
public enum GameMode
{
	TimeTrial,
	Eliminator,
	Combat,
	Unused3,
	Unused4,
    FreeForAll,
    Unused6,    
    MineAttack,
    Training,
    Challenge,
    TimeAttack,
    SpeedCrusher,
    Store,
}
