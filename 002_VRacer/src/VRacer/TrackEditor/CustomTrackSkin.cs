/*
 * Asset describing one track look: id, name, editor profile, side and centre range libraries,
 * start line prefab and placeable props, with prop ids kept unique when edited.
 */
using System.Collections.Generic;
using UnityEngine;
using static TrackEditorProfile;

namespace VRacer.TrackEditor
{
    [CreateAssetMenu(fileName = "CustomTrackSkin", menuName = "VRacer/CustomTracks/CustomTrackSkin", order = 1)]
    public class CustomTrackSkin : ScriptableObject
    {
        public int id;
        public string displayName;
        public TrackEditorProfile profile;
        public List<GlobalRange> sideRangeLibrary = new List<GlobalRange>();
        public List<GlobalRange> centerRangeLibrary = new List<GlobalRange>();
        public GameObject startLine;
        public List<Prop> propsLibrary = new List<Prop>();

        [System.Serializable]
        public class Prop
        {
            public int id;
            public Transform prefab;
            public Vector3 thumbnailOffset;
            public float thumbnailDistance = 1f;
        }

        /// <summary>
        /// Duplicate prop ids are raised until free, in list order; e.g. ids 3, 3, 4 become 3, 4,
        /// 5.
        /// </summary>
        void OnValidate()
        {
            HashSet<int> ids = new HashSet<int>();
            foreach(var prop in propsLibrary)
            {
                while(ids.Contains(prop.id))
                    prop.id++;
                ids.Add(prop.id);
            }
        }
    }
}
