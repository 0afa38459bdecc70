/*
 * Gives the lateral distance from the border at a track distance: a fixed base plus an amplitude
 * shaped by a curve over `range`.
 */
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
    //--------------------------------------------------------------
    [System.Serializable]
    public class SideDeformation
    //--------------------------------------------------------------
    {
        public float distanceFromBorder;
        [Header("Additional Distance")]
        public float amplitude;
        public AnimationCurve curve;
        [HideInInspector]
        public Vector2 range;

        //-----------------------------------------------------
        public float Distance(float l)
        //-----------------------------------------------------
        {
            // Example: base 2, amplitude 3, range (100,200) and l 150 give 2 + 3*curve(0.5). If y
            // <= x, only the base is returned.
            return distanceFromBorder + (range.y > range.x ? amplitude * curve.Evaluate((l - range.x) / (range.y - range.x)) : 0f);
        }
    }
}
