// Stand-in for Cinemachine.CameraState (Cinemachine 2), written for this project: the pose and lens
// a virtual camera computes each frame.
using UnityEngine;

namespace Cinemachine
{
    public struct CameraState
    {
        public static CameraState Default
        {
            get
            {
                CameraState s = new CameraState();
                s.Lens = LensSettings.Default;
                s.ReferenceUp = Vector3.up;
                s.RawPosition = Vector3.zero;
                s.RawOrientation = Quaternion.identity;
                return s;
            }
        }

        public LensSettings Lens;
        public Vector3 ReferenceUp;
        public Vector3 ReferenceLookAt;
        public bool HasLookAt;
        public Vector3 RawPosition;
        public Quaternion RawOrientation;

        public Vector3 FinalPosition { get { return RawPosition; } }

        /// <summary>The orientation with the lens's dutch (roll) applied.</summary>
        public Quaternion FinalOrientation
        {
            get { return Mathf.Abs(Lens.Dutch) > 0.0001f ? RawOrientation * Quaternion.AngleAxis(Lens.Dutch, Vector3.forward) : RawOrientation; }
        }
    }
}
