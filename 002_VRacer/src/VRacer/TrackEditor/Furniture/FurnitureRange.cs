/*
 * Draws each entry's prefab over a span of the track, with left and right side deformations.
 * `ValidatedRange` normalises `range` for a looping track. Each entry may narrow the span to a
 * fraction through `relativeRange`. The selected gizmo marks the raw range ends and a centre
 * polyline.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
//--------------------------------------------------------------

{
    //--------------------------------------------------------------
    public class FurnitureRange : FurnitureRangeBase
    //--------------------------------------------------------------
    {   
        //-----------------------------------------------------
        [System.Serializable]
        public class Entry
        //-----------------------------------------------------
        {
            public Furniture prefab;
            public Side side;
            public Vector3 offsetAndRoll;
            public TrackHeightMode heightMode;
            [Tooltip("USed only with heightMode=AbsoluteHeight")]
            public float absoluteHeightValue;
            /// <summary>
            /// A fraction of the validated span. It is used only when x &lt; y, and otherwise the
            /// whole span is used.
            /// </summary>
            public Vector2 relativeRange = new Vector2(0,1);
            public Vector2 scale = Vector2.one;
        }
        //-----------------------------------------------------
        public Vector2 range;
        /// <summary>
        /// Passed as `{left, right}`, matching Transform's use of index 0 for negative x.
        /// </summary>
        public SideDeformation rightSide = new SideDeformation();
        public SideDeformation leftSide = new SideDeformation();
        public List<Entry> list = new List<Entry>(); 

        protected Vector2 ValidatedRange
        {
            get
            {
                float _trackLength = TS.Length;
                // A zero range means the whole track.
                if(range.magnitude == 0) return new Vector2(0, _trackLength);
                // Afterwards 0 <= x and x <= y <= x+L. Example with L 1000: (-50,20) becomes
                // (950,1020).
                Vector2 _vRange = range;
                while(_vRange.x < 0) _vRange.x += _trackLength;
                while(_vRange.y < _vRange.x ) _vRange.y += _trackLength;
                while(_vRange.y > _vRange.x + _trackLength) _vRange.y -= _trackLength;
                return _vRange;
            }
        }

        //-----------------------------------------------------
        public override void Draw(List<IDuplicateObject> duplicateObjects)
        //-----------------------------------------------------
        {
            List<SideDeformation> sideDLR = new List<SideDeformation>{leftSide, rightSide};
            bool includeColliders = true;

            foreach(Entry _e in list)
            {
                if(_e.prefab == null) continue;

                Vector2 _r = ValidatedRange;
                // Example: span (100,300) with relativeRange (0.25,0.5) gives (150,200). y is set
                // first because it needs the original x.
                if(_e.relativeRange.x < _e.relativeRange.y)
                {
                    float _l = _r.y - _r.x;
                    _r.y = _r.x + _l * _e.relativeRange.y;
                    _r.x = _r.x + _l * _e.relativeRange.x;
                }

                _e.prefab.Draw(_r, duplicateObjects, sideDLR, _e.offsetAndRoll, _e.scale, includeColliders, _e.side, _e.heightMode, _e.absoluteHeightValue);
                // Only the first drawn entry includes colliders.
                includeColliders = false;
            }
        }

        //-----------------------------------------------------
        void OnDrawGizmosSelected()
        //-----------------------------------------------------
        {
            // Uses the raw range, not ValidatedRange. The end marks run from lateral -1 to 2, and
            // the polyline at 0.5 has at least 10 segments, or one per 10 units.
            if(TS == null) return;
            Gizmos.color = Color.green;
            Vector3 up = 0.01f * Vector3.up;
           
            Gizmos.DrawLine(TS.WorldPosition(range.x, up, -1), TS.WorldPosition(range.x, up, 2));
            Gizmos.DrawLine(TS.WorldPosition(range.y, up, -1), TS.WorldPosition(range.y, up, 2));

            int steps = Mathf.Max(10, Mathf.RoundToInt((range.y - range.x) / 10));
            for(int i=0; i<steps;i++)
            {
                Gizmos.DrawLine(TS.WorldPosition(Mathf.Lerp(range.x , range.y , i*1f/steps), up, .5f), TS.WorldPosition(Mathf.Lerp(range.x , range.y , (i+1)*1f/steps), up, .5f));
            }        
        }
    }

}
