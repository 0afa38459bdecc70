/*
 * Asset holding the sound-event-to-clip table and a link to the announce map. Get(SoundEvent)
 * builds a dictionary from the list on first use, skipping entries without a clip. A later entry
 * for the same event overwrites an earlier one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;

[CreateAssetMenu(fileName = "UnityAudioAsset", menuName = "VRacer/Audio/UnityAudioAsset")]
public class UnityAudioAssets : ScriptableObject
{
    [Serializable]
    public class Entry
    {
        public SoundEvent evt;
        public AudioClip clip;
    }
    public UnityAduioAnnounceMap announceMapping;

    public List<Entry> mapping = new List<Entry>();
    Dictionary<SoundEvent, AudioClip> _map;


    public AudioClip Get(SoundEvent evt)
    {
        // The table is rebuilt while it is empty, so a list with no clips is rescanned on every
        // call; once filled, later edits to mapping are not seen.
        if (_map == null || _map.Count == 0)
        {
            _map = new Dictionary<SoundEvent, AudioClip>();
            foreach (var e in mapping)
            {
                if (e.clip != null)
                {
                    _map[e.evt] = e.clip;
                }        
                
            }
        }
        _map.TryGetValue(evt, out var clip);
        return clip;
    }

    /// <summary>
    /// Calls for announce clips in event map.
    /// </summary>
    public AudioClip Get(AnnounceEvent evt)
    {
        // Announce lookups go straight to the linked map and return the first matching clip.
        return announceMapping.Get(evt);
    }
}
