/*
 * Links a player id to its Photon Voice Speaker and routes the enableVoice toggle. For the owner
 * it switches the scene Recorder's transmission, and for anyone else it switches the matched
 * speaker's AudioSource.
 */
using Photon.Voice.Unity;
using UnityEngine;

public class VoiceChatObserver : JMonoBehaviour
{
    public bool owner;
    public int playerId;
    public Speaker _voice;
    public PropertyController<bool> enableVoice = new PropertyController<bool>(true);

    protected bool FindPhotonVoice()
    {
        var objects = FindObjectsOfType<Speaker>();

        // There is no break, so when several speakers share the id the last one found wins.
        foreach (var o in objects)
        {
            if (o.playerId == playerId)
            {
                _voice = o;
            }
        }

        if (_voice == null)
        {
            return false;
        }
        
        // Each successful call adds another handler, so calling it again subscribes duplicates.
        enableVoice.OnValueChanged += (bool x) =>
        {
            if (owner)
            {
                FindObjectOfType<Recorder>().TransmitEnabled = x;
            }
            else
            {
                _voice.GetComponent<AudioSource>().enabled = x;
            }
        };

        return true;
    }

    [ContextMenu("TestVoiceEnabled")]
    private void IsVoiceEnabled()
    {
        Debug.Log(enableVoice.Value);
    }
    
    public virtual void Start()
    {
        Debug.Log("TO DO: reconnect voice chat toggles");
    }

    /// <summary>
    /// Polls every half second until a matching speaker appears.
    /// </summary>
    private System.Collections.IEnumerator FindVoice()
    {
        while (!FindPhotonVoice())
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

}
