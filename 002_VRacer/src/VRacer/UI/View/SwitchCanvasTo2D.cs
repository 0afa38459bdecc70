/*
 * Outside VR, switches this object's Canvas to screen-space overlay on Awake; in VR its render
 * mode is left unchanged.
 */
using UnityEngine;

namespace VRacer.UI.View
{
    public class SwitchCanvasTo2D : MonoBehaviour
    {
        void Awake()
        {
            if (!Meltetor.VR.VRInput.isVR)
            {
                GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            }
        }
    }
}
