/*
 * Recenters XR tracking once at start and again on each press of the trigger mapped to Start,
 * raising OnRecenter after each recenter. Outside VR the component disables itself in Awake, so
 * Start only runs if it is enabled later.
 */
using System;
using UnityEngine;
using UnityEngine.XR;

namespace Meltetor.VR
{
    [DefaultExecutionOrder(-2000)]
    public class VRRecenter : MonoBehaviour
    {
        public event Action OnRecenter;
        private VRTrigger _recenter;

        private void Awake()
        {
            if (!VRInput.isVR)
            {
                enabled = false;
            }
        }

        // Start is called before the first frame update
        public virtual void Start()
        {
            _recenter = VRInput.GetTrigger(VRInput.Button.Start);
            _recenter.OnPress += Recenter;
            Recenter();
        }

        private void OnEnable()
        {
            // This is null before Start runs, and Start subscribes itself; this path re-subscribes
            // after a disable.
            if (_recenter != null)
            {
                _recenter.OnPress += Recenter;
            }
        }

        private void OnDisable()
        {
            if (_recenter != null)
            {
                _recenter.OnPress -= Recenter;
            }
        }

        private void Recenter()
        {
            InputTracking.Recenter();
            OnRecenter?.Invoke();
        }
    }
}
