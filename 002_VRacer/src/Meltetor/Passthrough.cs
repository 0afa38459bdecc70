/*
 * Registers as the `IPassthrough` service and toggles Quest passthrough through `OVRManager`.
 * Passthrough is effective only when it is both wanted and requested through `Activate`; setting
 * `PassthroughWanted` calls `Activate` with the same value. When enabled, the MainCamera tag moves
 * from the game camera to the UI camera, and the UI camera clears to a solid color instead of the
 * skybox. `OnActivate` then reports the resulting state.
 */
using DG.Tweening;
using Meltetor.UI;
using System;
using UnityEngine;

namespace Meltetor 
{
    public class Passthrough : JMonoBehaviour, IService, IPassthrough
    {
        private OVRManager _vrManager;
        
        private bool _passthroughWanted;
        public bool PassthroughWanted
        {
            get
            {
                return _passthroughWanted;
            }
            set
            {
                // Setting true enables passthrough immediately, and setting false disables it,
                // because `Activate` gets the new value.
                _passthroughWanted = value;
                Activate(_passthroughWanted);
            }
        }

        private bool _passthroughEnabled;
        public bool PassthroughEnabled
        {
            get
            {
                return _passthroughEnabled;
            }
        }

        public event Action<bool> OnActivate;

        private void Awake()
        {
            // Takes the first `OVRManager` found at `Awake`. `Activate` writes to it without a
            // null check.
            _vrManager = FindObjectOfType<OVRManager>();
            RegisterService();
        }

        public void RegisterService()
        {
            JServices.Register<IPassthrough>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<IPassthrough>(this);
        }

        public void Activate(bool state)
        {
            // Example: with wanted false, `Activate(true)` still leaves passthrough off. With
            // wanted true, `Activate(false)` turns it off until it is activated again.
            _passthroughEnabled = _passthroughWanted && state;
            // Exactly one of the two cameras carries the MainCamera tag at a time.
            Globals.Camera.tag = _passthroughEnabled ? "Untagged" : "MainCamera";
            Globals.UICamera.tag = _passthroughEnabled ? "MainCamera" : "Untagged";
            _vrManager.isInsightPassthroughEnabled = _passthroughEnabled;

            Globals.UICamera.clearFlags = _passthroughEnabled? CameraClearFlags.SolidColor : CameraClearFlags.Skybox;

            OnActivate?.Invoke(_passthroughEnabled);
        }
    }
}
