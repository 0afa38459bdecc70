/*
 * Gives a hand two jobs. Each frame, when the hand is not already interacting and its trigger is
 * released, it searches a sphere around the hand for a HandHandle usable by this hand side and
 * calls that handle's Init, which hands control over. It also forwards pointer canvas hits to
 * start or stop a UI pointing pose, and turns the pointer on and off with its own enabled state.
 * It needs a HandAnimationController on the same object.
 */
using UnityEngine;

namespace Meltetor.VR
{
    public class HandStateController : JMonoBehaviour
    {
        public VRPointer pointer;
        public Vector3 colliderPosition = Vector3.zero;
        public float collisionRadius = 0.1f;
        /// <summary>
        /// 255 selects layers 0 through 7.
        /// </summary>
        public LayerMask interactingLayers = 255;

        [SerializeField]Collider _currentInteractor;
        HandHandle _handInteractor;
        VRTrigger _grabTrigger;
        [SerializeField]VRFingerCanvas _pointedCanvas;
        HandAnimationController _hand;

        /// <summary>
        /// Every slot the overlap fills is checked; the first acceptable handle is moved to the first
        /// slot, and with several handles which one lands first is left to the physics query.
        /// </summary>
        Collider[] hoveredObject = new Collider[2];

        public AnimationClip pointingAtUI;

        public AnimationClip tempTryInteract;

        void Start()
        {
            _hand = GetComponent<HandAnimationController>();
            // Uses the left or right trigger according to the hand's side.
            _grabTrigger = VRInput.GetTrigger(_hand.handType == HandType.left ? VRInput.Button.LeftTrigger : VRInput.Button.RightTrigger);
            if (pointer)
            {
                pointer.OnHitCanvasChanged += (x) =>
                    {
                        // Canvas changes are ignored while disabled, so no UI pose starts then.
                        if (!enabled)
                        {
                            return;
                        }
                        _pointedCanvas = pointer.HitCanvas;
                        if (x)
                        {
                            _hand.StartInteract(pointingAtUI);
                        }
                        else
                        {
                            _hand.StopInteract();
                        }
                    };
            }
        }

        private void OnEnable()
        {
            pointer.enabled = true;
        }

        private void OnDisable()
        {
            pointer.enabled = false;
            if (_hand)
            {
                _hand.StopInteract();
            }
        }

        void Update()
        {
            CheckForInteraction();
        }

        void CheckForInteraction()
        {
            if (!_hand.IsInteracting)
            {
                // Handles are only activated with the trigger up, so a hand arriving with the
                // trigger already held does not grab; the handle then waits for a fresh press.
                if (!_grabTrigger.IsDown())
                {
                    if (CheckOverlap() != null)
                    {
                        // CheckOverlap leaves the accepted collider in slot 0.
                        _currentInteractor = hoveredObject[0];

                        _handInteractor = _currentInteractor.GetComponent<HandHandle>();
                        if (_handInteractor)
                        {
                            _handInteractor.Init(transform.GetComponent<HandAnimationController>(),_grabTrigger);
                        }
                    }
                }

            }
        }

        private Collider CheckOverlap()
        {
            hoveredObject[0] = null;
            // The radius is scaled the same way as the handle's range check, so 0.1 with unit
            // scale searches about 0.173.
            int hitCount = Physics.OverlapSphereNonAlloc(transform.TransformPoint(colliderPosition),collisionRadius*transform.lossyScale.magnitude,hoveredObject,interactingLayers);
            for (int i = 0; i < hitCount; i++)
            {
                // Each hit is copied into slot 0 and cleared if rejected. For a right hand with
                // hits [no handle, left-only handle], both are cleared and null is returned.
                hoveredObject[0] = hoveredObject[i];
                if (hoveredObject[0])
                {
                    HandHandle handHandle = hoveredObject[0].GetComponent<HandHandle>();
                    if (handHandle == null)
                    {
                        hoveredObject[0] = null;
                    }
                    else
                    {
                        switch (handHandle.handType)
                        {
                            // Handles marked for both hands accept either hand; any other handle
                            // must match this hand's side.
                            case HandType.both: break;
                            default:
                                if (handHandle.handType != _hand.handType)
                                {
                                    hoveredObject[0] = null;
                                }
                                break;
                        }
                    }
                }
                if (hoveredObject[0])
                {
                    break;
                }
            }
            return hoveredObject[0];
        }


        public void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.TransformPoint(colliderPosition), collisionRadius*transform.lossyScale.magnitude);
        }
    }
}
