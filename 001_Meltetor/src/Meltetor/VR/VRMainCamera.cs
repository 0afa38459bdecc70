/*
 * Lazy static lookups for the scene's main camera and its rig. Main prefers the Camera on the
 * object holding VRMainCamera, falls back to Camera.main, and caches the result; assigning Main
 * replaces the cached camera.
 */
using UnityEngine;

namespace Meltetor.VR
{
    public class VRMainCamera : MonoBehaviour
    {
        public Transform rig;

        private static Camera _main;

        public static Camera Main
        {
            get
            {
                if (_main == null)
                {
                    VRMainCamera vrmain = FindObjectOfType<VRMainCamera>();
                    _main = vrmain != null ? vrmain.GetComponent<Camera>() : Camera.main;
                }
                return _main;
            }
            set
            {
                _main = value;
            }
        }

        private static Transform _rig;

        public static Transform Rig
        {
            get
            {
                if (_rig == null)
                {
                    // The rig is the parent of the VRMainCamera object, cached in the same way as
                    // Main.
                    _rig = FindObjectOfType<VRMainCamera>().transform.parent;
                }
                return _rig;
            }
        }
    }
}
