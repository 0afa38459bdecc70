/*
 * Asset holding a track length and its speed nodes; an editor action sets the x offset of every
 * AIPosition node to 0.5.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.DataModel
{
    [CreateAssetMenu(fileName = "Track", menuName = "VRacer/TrackSpeedAsset", order = 1)]
    public class TrackSpeedData : ScriptableObject
    {
        
        public float length;
        public List<SpeedNode> nodes = new List<SpeedNode>();
  
        [ContextMenu("ResetAIPositionOffset")]
        void ResetAIPositionOffset()
        {
            foreach (var node in nodes)
            {
                if (node.type == SpeedNode.Type.AIPosition)
                    node.offset.x = 0.5f;
            }
        }
    }
}
