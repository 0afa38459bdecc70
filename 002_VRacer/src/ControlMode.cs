/// <summary>
/// Lists steering control schemes, from head and triggers to gamepads and handlebar.
/// </summary>
public enum ControlMode
{
	Head,
	Triggers,
	TriggerAndRoll,
    Stick,
    StickLeftHanded,
    GamePad,
    GamePadLeft,
    HandleBar
}
