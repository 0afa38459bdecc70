/*
 * Registers itself as the IVRRendering service and controls headset rendering: the foveated
 * rendering level, the post-processing path used by the URP renderer and shaders, and the quality
 * level. A Start coroutine waits for any XR input device and then takes the center-eye device.
 * Update polls that device's user presence, raising OnPresenceChanged on changes, and raises
 * OnRecenter when the head moves more than 0.2 units in one frame. OnRecenter also fires on
 * OVRManager's recentered-pose event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR;

namespace Meltetor.VR
{
    public class VRRendering : JMonoBehaviour, IVRRendering, IService
    {
        /// Event triggered when a change if the presence is detected
        public event Action<bool> OnPresenceChanged;

        [Header("Debug")]
        [SerializeField] bool simulateQuest2InEditor = true;

        /// Current headset (either Quest_2, PSVR or unknown)
        private string _headset = "unknown";

        [SerializeField]
        PostProcessMode _postProcessMode = PostProcessMode.PostProcess;

        /// The Headset is on or not?
        protected bool Presence
        {
            set
            {
                // Only changes raise the event; because _presence starts true, a first reading of
                // true is silent.
                if (value != _presence)
                {
                    _presence = value;
                    if (value)
                    {
                        JLog("OnPresence");
                    }
                    OnPresenceChanged?.Invoke(_presence);
                }
            }
        }

        public bool IsVR
        {
            get
            {
                // True when any XR display subsystem is running; a new list is filled on each
                // read.
                List<XRDisplaySubsystem> subsystems = new List<XRDisplaySubsystem>();
                SubsystemManager.GetInstances(subsystems);
                foreach (var subsystem in subsystems)
                {
                    if (subsystem.running)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public int FFR
        {
            get
            {
                return _ffr;
            }
            set
            {
                // Clamped to the range 0 to 4, so 7 becomes 4 and -1 becomes 0, then cast directly
                // to the plugin's level enum.
                _ffr = Mathf.Clamp(value, 0, 4);
                OVRPlugin.foveatedRenderingLevel = (OVRPlugin.FoveatedRenderingLevel)_ffr;
            }
        }

        private int _ffr;

        public string Headset
        {
            get
            {
                return _headset;
            }
            set
            {
                _headset = value;
                // Any name containing QUEST2 gets level 4; every other name gets level 2.
                if (_headset.Contains(QUEST2))
                {
                    FFR = 4;
                }
                else
                {
                    FFR = 2;
                }
                JLog("Headset: " + value);
            }
        }

        /// <summary>
        /// Switch between PostProcess and Color Grading Forward rendering mode
        /// Color grading forward change only the main camera RT
        /// </summary>
        public PostProcessMode PostProcessMode
        {
            get
            {
                return _postProcessMode;
            }
            set
            {
                _postProcessMode = value;
                RefreshPostProcessing();
                OnPostProcessModeChanged?.Invoke(_postProcessMode);
            }
        }

        private bool _presence = true;

        public event Action<PostProcessMode> OnPostProcessModeChanged;
        public event Action OnRecenter;

        [SerializeField]
        Transform _head;

        public const string QUEST2 = "Quest_2";
        public const string PSVR = "PSVR";

        void Awake()
        {
            RegisterService();
            RefreshPostProcessing();
            FFR = 0; // Disable it first, because the FFR level does not change if set to the current value
            FFR = 4;
        }

        InputDevice headDevice;
        bool _deviceFound;

        Vector3 _lastHeadPosition;

        IEnumerator Start()
        {
            // Needs at least one device before running the test
            List<InputDevice> devices = new List<InputDevice>();
            // Polls at every end of frame; the coroutine cannot move past this loop until at least
            // one XR input device is reported.
            do
            {
                yield return new WaitForEndOfFrame();
                InputDevices.GetDevices(devices);
            }
            while (devices.Count <= 0);

            List<InputDevice> p = new List<InputDevice>();
            InputDevices.GetDevicesAtXRNode(XRNode.CenterEye, p);
            if (p.Count > 0)
            {
                headDevice = p[0];
                _deviceFound = true;
            }
            else
            {
                // Without a center-eye device, disabling the component stops Update.
                Debug.Log("No device found at start " + devices.Count);
                enabled = false;
            }
            _lastHeadPosition = _head.localPosition;

            // Each recentered pose reported by OVRManager is forwarded to OnRecenter.
            OVRManager.display.RecenteredPose += () => { OnRecenter?.Invoke(); };
        }

        void Update()
        {
            if (_deviceFound)
            {
                if (headDevice.isValid)
                {
                    if (headDevice.TryGetFeatureValue(CommonUsages.userPresence, out bool value))
                    {
                        Presence = value;
                    }
                    // A jump of more than 0.2 units in the head's local position between two
                    // frames counts as a recenter; for example, one axis moving from 0.05 to 0.3.
                    if (Vector3.Distance(_head.localPosition, _lastHeadPosition) > .2f)
                    {
                        JLog("OnRecenter");
                        OnRecenter?.Invoke();
                    }
                }
            }
            // Updated every frame, even without a device, so the distance always compares
            // consecutive frames.
            _lastHeadPosition = _head.localPosition;
        }

        public void RegisterService()
        {
            JServices.Register<IVRRendering>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<IVRRendering>(this);
        }

        [ContextMenu("RefreshPostProcessing")]
        void RefreshPostProcessing()
        {
            JLog($"Set rendering to {_postProcessMode}");
            SetPostProcessing(_postProcessMode);
        }

        public static void SetPostProcessing(PostProcessMode mode)
        {
            // Both keywords are cleared first, so at most one is left enabled for the chosen mode.
            Shader.DisableKeyword("_COLOR_TRANSFORM_IN_FORWARD");
            Shader.DisableKeyword("_COLOR_TRANSFORM_IN_FORWARD_ACES");

            // Each renderer flag is true only for its matching mode.
            UniversalRenderer.meltetorColorGrading = mode == PostProcessMode.ColorGradingForward;
            UniversalRenderer.meltetorColorGradingACES = mode == PostProcessMode.ColorGradingForwardACES;
            UniversalRenderer.meltetorRenderPost = mode == PostProcessMode.PostProcess;

            if (mode == PostProcessMode.ColorGradingForward)
            {
                Shader.EnableKeyword("_COLOR_TRANSFORM_IN_FORWARD");
            }
            else if (mode == PostProcessMode.ColorGradingForwardACES)
            {
                Shader.EnableKeyword("_COLOR_TRANSFORM_IN_FORWARD_ACES");
            }

            // Quality level 1 for PostProcess, and 0 for any other mode.
            QualitySettings.SetQualityLevel(mode == PostProcessMode.PostProcess ? 1 : 0);
        }
    }
}
