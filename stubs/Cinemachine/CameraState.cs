// Stand-in for Cinemachine.CameraState (Cinemachine 2), written for this project: the pose and lens
// a virtual camera computes each frame.
using UnityEngine;

namespace Cinemachine
{
    internal struct CameraState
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
    }
}
