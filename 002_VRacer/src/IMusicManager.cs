/// <summary>
/// Controls music playback and the fading of sound-effect volume.
/// </summary>
public interface IMusicManager {
	void FadeSFX (bool state);
	void StopMusic ();
	void PlayMusic ();
	float SFXVolumeFade {get; set;}
}
