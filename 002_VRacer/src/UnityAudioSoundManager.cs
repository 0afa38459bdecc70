/*
 * Registers itself as the ISoundManager service in Awake and unregisters in OnDestroy. Sound and
 * announce events are turned into clips through the assets asset and played as one-shots; a
 * missing asset or clip is logged and nothing plays. PlayOneShot prefers an AudioSource on the
 * given object. Otherwise it moves the shared default UI source to the object's world position, or
 * back to its stored local position when no object is given.
 */
using UnityEngine;

public class UnityAudioSoundManager : JMonoBehaviour, IService, ISoundManager
{
    public UnityAudioAssets assets;

    public AudioSource defaultUIAudioSource;
    /// <summary>
    /// Captured in Awake so the default source can be returned to its resting place after being
    /// moved to a caller's position.
    /// </summary>
    Vector3 _defaultLocalPosition = Vector3.zero;

    private void Awake()
    {
        RegisterService();
        if (defaultUIAudioSource)
        {
            _defaultLocalPosition = defaultUIAudioSource.transform.localPosition;
        }
        else
        {
            JLogError("Undefined defaultUIAudioSource");
        }
    }
    
    void Start()
    {
    
    
    }


    public void RegisterService()
    {
        JServices.Register<ISoundManager>(this);
    }

    private void OnDestroy()
    {
        JServices.Unregister<ISoundManager>(this);
    }

    public void Play(SoundEvent evt, GameObject src = null)
    {
        if (assets == null || assets.Get(evt) == null)
        {
            JLogError($"No sound to play for event: {evt}");
            return;
        }
        // The clip is looked up again after the null check; both calls go through the same asset
        // table.
        PlayOneShot(assets.Get(evt), src);

    }

    public void Play(AnnounceEvent evt, GameObject src = null)
    {
        if (assets == null || assets.Get(evt) == null)
        {
            JLogError($"No sound to play for announce event: {evt}");
            return;
        }
        PlayOneShot(assets.Get(evt), src);
 
    }

    /// <summary>
    /// In-game effect events are accepted but produce no sound.
    /// </summary>
    public void Play(InGameFxEvent evt, GameObject src = null)
    {
    }

    private void PlayOneShot(AudioClip clip, GameObject src)
    {
        if (src != null) {
        
            AudioSource audioSource = src.GetComponent<AudioSource>();
            if (audioSource != null)
            {   
                audioSource.PlayOneShot(clip);
                return;
            }
            else
            {
                // Only the position is moved, so the sound plays from the object without the
                // source being parented to it.
                defaultUIAudioSource.transform.position = src.transform.position;
            }
        }
        else
        {
            // With no object, the source goes back to its Awake-time local position, undoing any
            // earlier move.
            defaultUIAudioSource.transform.localPosition = _defaultLocalPosition;
        }
        
        defaultUIAudioSource.PlayOneShot(clip);
    
    }

}
