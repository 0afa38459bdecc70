using UnityEngine;


/// <summary>
/// Base class for sound clips, containing an AudioClip and an AudioEvent.
/// </summary>
public class SoundClipBase
{
    public AudioClip clip;
    public SimpleAudioEvent audioEvent;

    /// <summary>
    /// Does nothing when no audio event is assigned; the plain clip is never played here.
    /// </summary>
    public void Play(Transform source)
    {
        if (audioEvent) { audioEvent.Play(source); }
    }
}
