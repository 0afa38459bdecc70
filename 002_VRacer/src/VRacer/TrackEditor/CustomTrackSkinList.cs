/*
 * Asset listing the available skins and finding one by id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor
{
    [CreateAssetMenu(fileName = "CustomTrackSkinList", menuName = "VRacer/CustomTracks/CustomTrackSkinList", order = 1)]
    public class CustomTrackSkinList : ScriptableObject
    {
        public List<CustomTrackSkin> list;
        
        /// <summary>
        /// Falls back to the first skin when no id matches; an empty list makes that fallback
        /// throw.
        /// </summary>
        public CustomTrackSkin GetSkin(int id)
        {
            foreach(var skin in list)
                if(skin.id == id)
                    return skin;
            return list[0];
        }
    }    
}
