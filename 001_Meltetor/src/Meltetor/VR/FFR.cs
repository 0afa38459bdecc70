/*
 * Holds a level, a frame rate and a runtime-change flag as inspector settings.
 */
using UnityEngine;

namespace Meltetor.VR
{
    public class FFR : MonoBehaviour
    {
        public int level = 4;
        public float fps = 90;
        public bool enableRuntimeChangeWithB = false;
        VRTrigger _trigger;
    }
}
