/*
 * ScriptableObject mapping announce events to entries, each holding a clip and an optional audio
 * event. Get and GetAudioClip both return the clip of the first entry whose type matches, or null.
 * Play instead triggers the audio event of every matching entry that has one.
 */
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// A map used to fetch different vocal tones.
/// </summary>
[CreateAssetMenu(menuName = "VRacer/Announce Event")]
public class UnityAduioAnnounceMap : ScriptableObject
{
    // Inspector mapped values.
    [System.Serializable]
    public class Clips : SoundClipBase
    {
        /// <summary>
        /// Key used by all three lookups; several entries may share the same type.
        /// </summary>
        public AnnounceEvent type;
    }

    public List<Clips> list;

    public AudioClip Get(AnnounceEvent type)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].type == type)
            {
                return list[i].clip;
            }
        }
        return null;
    }

    public void Play(Transform source, AnnounceEvent type)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            // Unlike the getters, this keeps going past the first match and plays each matching
            // event.
            if (list[i].type == type && list[i].audioEvent)
            {
                list[i].audioEvent.Play(source);
            }
        }
    }

    public AudioClip GetAudioClip(AnnounceEvent type)
    {
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].type == type)
            {
                return list[i].clip;
            }
        }

        return null;
    }
}
