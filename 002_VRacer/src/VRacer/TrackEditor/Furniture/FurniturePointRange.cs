/*
 * Places each entry's prefab at the single track distance `zPosition`. A prefab with a center
 * section gets a span of that length centred on the point, moved forward one track length if it
 * would start before 0. Only the first drawn entry includes colliders.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
//--------------------------------------------------------------

{
    
    //--------------------------------------------------------------
    public class FurniturePointRange : FurnitureRangeBase
    //--------------------------------------------------------------
    {        
        //-----------------------------------------------------
        [System.Serializable]
        public class Entry
        //-----------------------------------------------------
        {
            /// <summary>
            /// Entries with a null prefab are skipped.
            /// </summary>
            public Furniture prefab;
            public Side side;
            public Vector3 offsetAndRoll;
            public TrackHeightMode heightMode;
            public float absoluteHeight;
            public Vector2 scale = Vector2.one;
        }
        //-----------------------------------------------------
        public List<Entry> list = new List<Entry>(); 
        public float zPosition;

        //-----------------------------------------------------
        public override void Draw(List<IDuplicateObject> duplicateObjects)
        //-----------------------------------------------------
        {
            // Both deformations are null, so centre objects get no sideways push.
            List<SideDeformation> sideDLR = new List<SideDeformation>{null, null};
            bool includeColliders = true;
            
            foreach(Entry _e in list)
            {
                if(_e.prefab == null) continue;

                Vector2 range = new Vector2(zPosition,zPosition);

                if(_e.prefab.center != null)
                {
                    range.x -= _e.prefab.center.Length / 2;
                    range.y += _e.prefab.center.Length / 2;
                    // Example: zPosition 2 and center length 10 give (-3,7), which becomes (L-3,
                    // L+7) for track length L. The end may pass L.
                    if(range.x < 0) {
                        range.x += TS.Length;
                        range.y += TS.Length;
                    }
                }                

                _e.prefab.Draw(range, duplicateObjects, sideDLR, _e.offsetAndRoll, _e.scale, includeColliders, _e.side, _e.heightMode, _e.absoluteHeight);
                // Only the first entry that is actually drawn passes true.
                includeColliders = false;
            }
        }


       
    }
}
