using UnityEngine;
using UnityEngine.XR;
using Meltetor.VR;

/// <summary>
/// Use with 'DeviceManager' to encapsulate data from a device. It's not enforced, but mock device classes exist
/// for keyboard input in the Editor. Use this to access simple booleans to update various things in the game
/// In addition to triggers you define, there should be a default set of things to adjust UI and HUD.
/// </summary>
public class InputProxy : JMonoSingleton<InputProxy>
{
	/// <summary>
	/// Each trigger is a delegate that reports whether its action happened; an unassigned one is
	/// null and has to be checked before it is called.
	/// </summary>
	public delegate bool InputTrigger();

	// How to trigger these things? VR 'run menu', a PC button, a flag in the set of settings
	public InputTrigger PressFire;
	public InputTrigger PressEnergy;
	public InputTrigger PressRecenter;
	public InputTrigger PressPause;
	public InputTrigger PressTakePhoto;
	public InputTrigger PressCalibrate;
	public InputTrigger ValidateUISelection;

}
