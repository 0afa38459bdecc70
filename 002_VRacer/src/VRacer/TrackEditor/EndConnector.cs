/*
 * Segment that closes a track by curving from its own transform to a start segment. Refresh caches
 * the start segment's position and forward and this transform's world-to-local matrix, and every
 * other member reads those cached values, so Refresh must run after either transform moves. When
 * the start segment is not roughly ahead and facing the same way, Length and positions collapse to
 * zero.
 */
using UnityEngine;

namespace VRacer.TrackEditor
{
    public class EndConnector : CustomSegmentBase
    {
        public Transform startSegment;

        public override int Type => -1;
        public override float Length 
        {
            get
            {
                // The straight distance to the end point, not the curve's arc length.
                if(!IsMostlyAligned)
                    return 0;
                return EndPosition.magnitude;
            }
        }

        private Vector3 _startSegmentPosition;
        private Vector3 _startSegmentForward;
        protected Vector3 EndForward => _transformWorldToLocal.MultiplyVector(_startSegmentForward).normalized;
        protected Vector3 EndPosition => _transformWorldToLocal.MultiplyPoint3x4(_startSegmentPosition);
        public override Vector3 WidthInfo => next.WidthInfo;
        private Matrix4x4 _transformWorldToLocal;

        /// <summary>
        /// True when the end lies within 100 units and more than 20 ahead along local z, and the
        /// start forward's local z exceeds 0.5, about 60 degrees from straight ahead.
        /// </summary>
        public bool IsMostlyAligned 
        {
            get 
            {
                var ep = EndPosition;
                return ep.magnitude < 100 && ep.z > 20 && EndForward.z > 0.5f;
            } 
        }

        public override void Refresh()
        {
            _transformWorldToLocal = transform.worldToLocalMatrix;
            _startSegmentPosition = startSegment.position;
            _startSegmentForward = startSegment.forward;
            base.Refresh();
        }

        public override Vector3 LocalPosition(float t, float offset = 0.5f)
        {
            if(!IsMostlyAligned)
                return Vector3.zero;
            
            float ro = RightOffset(t, offset);

            // Cubic Bezier from the local origin, whose term drops out. P1 lies along local
            // forward and P0 back from the end along EndForward, each half the distance away; e.g.
            // end (0,0,40) facing forward gives d = 20, P1 = P0 = (0,0,20), and t = 0.5 gives z =
            // 7.5 + 7.5 + 5 = 20.
            Vector3 P2 = EndPosition;
            Vector3 F3 = EndForward;
            float d = 0.5f * P2.magnitude;
            Vector3 P1 = d * Vector3.forward;
            Vector3 P0 = P2 - d * F3;
            Vector3 P3 = P2;

            Vector3 pos = 
                3 * (1 - t) * (1 - t) * t * P1 + 
                3 * (1 - t) * t * t * P0 + 
                t * t * t * P3;

            Vector3 f;
            // Direction comes from a step 0.01 ahead; the last 1% uses EndForward.
            if(t < 0.99f)
            {
                var t2 = t + 0.01f;
                f = (
                    3 * (1 - t2) * (1 - t2) * t2 * P1 + 
                    3 * (1 - t2) * t2 * t2 * P0 + 
                    t2 * t2 * t2 * P3 - pos).normalized;
            }
            else
                f = EndForward;

            Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
            Vector3 u = Vector3.Cross(f, r);
            
            float rad = RollRad(t);

            // The lateral offset follows the curve's right vector, while the roll lift and
            // vertical offset fade by (1 - t)^2 and vanish at t = 1.
            return pos + 
                ro * Mathf.Cos(rad) * r + 
                (1 - t) * (1 - t) * (ro * Mathf.Sin(-rad) + RollVerticalOffset(t, rad)) * u;
        }
    }
}
