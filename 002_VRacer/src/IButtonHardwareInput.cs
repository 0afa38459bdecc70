/// <summary>
/// Exposes whether the fire, energy and pause buttons are pressed.
/// </summary>
public interface IButtonHardwareInput {
	bool PressFire { get; }
	bool PressEnergy { get; }
	bool PressPause { get; }
}
