/*
 * A furniture prefab with start, center and end z sections. `Draw` hands a track span to every
 * child stretch. Side stretches are drawn once for each requested side with that side's
 * deformation, and centre stretches are drawn once with both deformations.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
    [ExecuteInEditMode]
    public class Furniture : ZRange
//--------------------------------------------------------------

    {
        
        //-----------------------------------------------------
        public ZRange start;        
        /// <summary>
        /// Callers size spans from `center.Length`, and centre stretches measure their children
        /// against `center.zRange`.
        /// </summary>
        public ZRange center;   
        public ZRange end;

        //-----------------------------------------------------
        public void Draw(Vector2 lengthOnTrack, List<IDuplicateObject> oList, List<SideDeformation> deformations, Vector3 offsetAndRoll, Vector2 scale, bool includeColliders, Side side, TrackHeightMode heightMode, float absoluteHeight)
        //-----------------------------------------------------
        {
            foreach(FurnitureStretch _stretch in GetComponentsInChildren<FurnitureStretch>())
            {
                // Right side uses `deformations[1]` and flag true, left side uses
                // `deformations[0]` and flag false. Any Side value other than Left or Right draws
                // both.
                if(side != Side.Left) _stretch.Draw(lengthOnTrack, oList, deformations[1], offsetAndRoll, scale, includeColliders, true, heightMode, absoluteHeight);
                if(side != Side.Right) _stretch.Draw(lengthOnTrack, oList, deformations[0], offsetAndRoll, scale, includeColliders, false, heightMode, absoluteHeight);
            }
            foreach(FurnitureCenterStretch _cstretch in GetComponentsInChildren<FurnitureCenterStretch>())
            {
                _cstretch.Draw(lengthOnTrack, oList, deformations);
            }
            
        }
    }
}
