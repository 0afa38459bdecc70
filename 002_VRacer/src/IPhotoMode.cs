/// <summary>
/// Controls photo mode: starting it, pausing it, and stepping one frame.
/// </summary>
public interface IPhotoMode {
	void TogglePause ();
	void StartPhotoMode ();
	bool IsPhotoModeActive { get; }
	void StepOneFrame ();
}
