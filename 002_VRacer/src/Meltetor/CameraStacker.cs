/*
 * Switches the camera setup according to the VR rendering service's post-process mode. In ACES
 * mode the UI camera becomes an Overlay in this camera's stack, and this camera keeps only its own
 * culling mask. In any other mode the UI camera is a Base camera, the stack is empty, and this
 * camera renders the combined mask of both. Awake captures the masks before Start subscribes to
 * the service and applies the current mode.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Meltetor.VR;

namespace Meltetor
{
    public class CameraStacker : JMonoBehaviour
    {
        public Camera uiCamera;
        public bool deactivateOnDisable;

        private int _cullingMask;
        private int _fullCullingMask;

        private bool _postProcess;

        public void Enable(bool state)
        {
            GetComponent<Camera>().enabled = state;
            // The UI camera renders only when ACES mode is on and this camera is being enabled.
            uiCamera.enabled = _postProcess && state;

            if(deactivateOnDisable)
            {
                gameObject.SetActive(state);
                uiCamera.gameObject.SetActive(state);
            }
        }

        void Awake()
        {
            _cullingMask = GetComponent<Camera>().cullingMask;
            // Bitwise OR of both masks, for example 0b0011 and 0b0100 give 0b0111, so this camera
            // can draw the UI layers itself when no overlay is stacked.
            _fullCullingMask = _cullingMask | uiCamera.cullingMask;
        }

        void Start()
        {
            var r = JServices.Get<IVRRendering>();
            r.OnPostProcessModeChanged += OnPostProcessModeChanged;
            OnPostProcessModeChanged(r.PostProcessMode);
        }

        private void OnDestroy()
        {
            // Unsubscribes only while the service is still registered.
            if(JServices.Exists<IVRRendering>())
            {
                JServices.Get<IVRRendering>().OnPostProcessModeChanged -= OnPostProcessModeChanged;
            }
        }

        private void OnPostProcessModeChanged(PostProcessMode mode)
        {
            _postProcess = mode == PostProcessMode.ACES;

            if (uiCamera == null)
            {
                return;
            }

            uiCamera.gameObject.GetComponent<UniversalAdditionalCameraData>().renderType = (mode == PostProcessMode.ACES) ? CameraRenderType.Overlay : CameraRenderType.Base;

            UniversalAdditionalCameraData data = gameObject.GetComponent<UniversalAdditionalCameraData>();
            data.cameraStack.Clear();

            if (mode == PostProcessMode.ACES)
            {
                data.cameraStack.Add(uiCamera);
                GetComponent<Camera>().cullingMask = _cullingMask;
            }
            else
            {
                GetComponent<Camera>().cullingMask = _fullCullingMask;
            }

            // Reapplies the current enabled state so the UI camera's enabled flag follows the new
            // _postProcess value.
            Enable(GetComponent<Camera>().enabled);
        }
    }
}
