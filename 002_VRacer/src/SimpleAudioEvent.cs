using UnityEngine;

/// <summary>
/// A sound asset: Play picks one of its clips at random, with a volume and a pitch drawn from
/// their ranges, and plays it from the given transform's audio source (one is added when the
/// transform has none; a source that was already there keeps its pitch).
/// </summary>
[CreateAssetMenu(fileName = "SimpleAudioEvent", menuName = "VRacer/SimpleAudioEvent", order = 1)]
public class SimpleAudioEvent : AudioEvent
{
    public AudioClip[] clips = new AudioClip[0];
    public Vector2 volume = new Vector2(1f, 1f);
    public Vector2 pitch = new Vector2(1f, 1f);
    [Range(0f, 1f)]
    public float spatialBlend = 1f;

    public override void Play(Transform source)
    {
        if (source == null || clips == null || clips.Length == 0)
        {
            return;
        }
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        if (clip == null)
        {
            return;
        }
        AudioSource audio = source.GetComponent<AudioSource>();
        if (audio == null)
        {
            audio = source.gameObject.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            audio.spatialBlend = spatialBlend;
            audio.pitch = Random.Range(pitch.x, pitch.y);
        }
        audio.PlayOneShot(clip, Random.Range(volume.x, volume.y));
    }
}
