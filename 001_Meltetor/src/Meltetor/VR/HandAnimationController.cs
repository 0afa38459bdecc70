using UnityEngine;

namespace Meltetor.VR
{
    /// <summary>
    /// Holds the hand in an interaction pose while something uses it (a handle, a UI canvas).
    /// StartInteract takes over the hand until StopInteract; with three poses the shown pose
    /// follows the hand's index trigger: try-grab while it is up and grab while it is down, or,
    /// with AutoGrab (the object is held without a press), grab while it is up and action while
    /// it is down. A missing pose falls back to the one before it.
    /// </summary>
    public class HandAnimationController : MonoBehaviour
    {
        public HandType handType = HandType.right;

        /// <summary>
        /// Set while the held object stays in the hand without the trigger.
        /// </summary>
        public bool AutoGrab { get; set; }

        bool _interacting = false;
        AnimationClip _tryGrabPose;
        AnimationClip _grabPose;
        AnimationClip _actionPose;
        [SerializeField] AnimationClip _currentPose;
        VRTrigger _trigger;

        public bool IsInteracting => _interacting;

        /// <summary>
        /// Holds one pose until StopInteract.
        /// </summary>
        public void StartInteract(AnimationClip pose)
        {
            StartInteract(pose, null, null);
        }

        /// <summary>
        /// Replaces any interaction in progress.
        /// </summary>
        public void StartInteract(AnimationClip tryGrabPose, AnimationClip grabPose, AnimationClip actionPose)
        {
            _interacting = true;
            _tryGrabPose = tryGrabPose;
            _grabPose = grabPose;
            _actionPose = actionPose;
            _currentPose = SelectPose();
        }

        /// <summary>
        /// Ends whatever interaction is in progress; the hand goes back to following the
        /// controller.
        /// </summary>
        public void StopInteract()
        {
            _interacting = false;
            _tryGrabPose = null;
            _grabPose = null;
            _actionPose = null;
            _currentPose = null;
        }

        /// <summary>
        /// Ends the interaction only if it was started with this first pose, so a caller cannot
        /// end an interaction that another one started since.
        /// </summary>
        public void StopInteract(AnimationClip tryGrabPose)
        {
            if (_interacting && _tryGrabPose == tryGrabPose)
            {
                StopInteract();
            }
        }

        void Update()
        {
            if (_interacting)
            {
                _currentPose = SelectPose();
            }
        }

        AnimationClip SelectPose()
        {
            // Single-pose interactions never read the trigger.
            if (_grabPose == null && _actionPose == null)
            {
                return _tryGrabPose;
            }
            bool down = TriggerDown();
            AnimationClip grab = _grabPose != null ? _grabPose : _tryGrabPose;
            if (AutoGrab)
            {
                return down && _actionPose != null ? _actionPose : grab;
            }
            return down ? grab : _tryGrabPose;
        }

        bool TriggerDown()
        {
            if (_trigger == null)
            {
                _trigger = VRInput.GetTrigger(handType == HandType.left ? VRInput.Button.LeftTrigger : VRInput.Button.RightTrigger);
            }
            return _trigger != null && _trigger.IsDown();
        }
    }
}
