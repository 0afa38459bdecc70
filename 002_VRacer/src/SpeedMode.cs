/// <summary>
/// Stages of a bike's engine and race state, from off to finished.
/// </summary>
public enum SpeedMode {
	EngineOff,
	EngineOn,
	Running,
	EndOfRace
}
