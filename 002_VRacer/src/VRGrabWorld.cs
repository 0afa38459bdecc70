/*
 * Lets the player move the whole VR rig by grabbing a box-shaped zone, and keeps the head camera
 * lined up with a target box. While a hand holds the zone, each frame the rig moves by the gap
 * between the hand and the point where the grab began, leaving out movement along the rig's own x
 * axis. When headVerticalPosition is set, the rig is also shifted so the camera matches that box's
 * world y and z. This happens at start, after a recenter, when headset presence returns, and each
 * frame the camera is outside the box until a "main" UI state is entered. Every rig move goes
 * through RefreshPosition, which also moves the UI root or the bike rig offset depending on the
 * game state.
 */
using System.Collections;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.VR;
using UnityEngine;

public class VRGrabWorld : VRGrabbableBase, IStateListener
{
    private bool _wasGrabbed;
    /// <summary>
    /// World point where the grabbing hand was at grab time; Update drags the rig so the hand moves
    /// back toward it.
    /// </summary>
    private Vector3 _worldPosition;

    public bool checkForGrabbed = true;
    public float grabDistance = 1f;
    public GameObject tooltip;

    [Header("AdaptToHeadPosition")]
    public BoxCollider headVerticalPosition;

    private Transform[] _hands;
    private float _tipVisibleTime;
    /// <summary>
    /// Set by the recenter event and handled in Update, so the correction coroutine starts from the
    /// main loop.
    /// </summary>
    private bool _needRecenter;
    private StateMachine _sm;
    private StateMachine _uiSm;
    /// <summary>
    /// Cleared for good once a UI state whose id contains "main" is entered; nothing here sets it
    /// back.
    /// </summary>
    private bool _checkIdealPositionAtStart = true;

    public override bool Near(Vector3 position)
    {
        // Works in local space, so the zone follows this object's position, rotation and scale.
        var local = transform.InverseTransformPoint(position);
        local = Vector3.Scale(local, local);
        // The largest squared axis is compared with grabDistance squared, so the zone is a box
        // with half-size grabDistance. With local (0.5, -0.8, 0.2), the squares are (0.25, 0.64,
        // 0.04), and 0.64 < 1 passes when grabDistance is 1. An already held zone always reports
        // false.
        return _hand == null && Mathf.Max(local.x, Mathf.Max(local.y, local.z)) < grabDistance * grabDistance;
    }

    public override void Grab(Transform hand)
    {
        base.Grab(hand);
        _worldPosition = _hand.position;
        _wasGrabbed = true;

        // Reads _uiSm, so Start must have run before any grab.
        if (tooltip && _uiSm.CurrentStateFullId.Contains("main"))
        {
            tooltip.SetActive(false);
        }
    }

    private void Start()
    {
        if (headVerticalPosition)
        {
            // These subscriptions exist only when a head box is set, since every correction path
            // needs it.
            JServices.Get<IVRRendering>().OnPresenceChanged += OnPresenceChanged;
            JServices.Get<IVRRendering>().OnRecenter += () =>
            {
                _needRecenter = true;
            };
        }

        _uiSm = JMonoSingleton<StateManager>.Instance.GetStateMachine("ui");
        _uiSm.AddListener(this);
        _sm = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");

        if (!checkForGrabbed)
        {
            _wasGrabbed = true;
        }

        if (VRInput.isVR)
        {
            _hands = new Transform[]
            {
                JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.LeftHand,
                JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.RightHand
            };
        }
        else
        {
            // Outside VR, disabling the component stops Update, so no dragging or per-frame
            // correction happens.
            enabled = false;
        }

        StartCoroutine(CorrectForIdealPosition());
    }

    private IEnumerator CorrectForIdealPosition()
    {
        // Cleared before correcting so Update starts this coroutine once per recenter, not on
        // every frame.
        _needRecenter = false;

        if (headVerticalPosition)
        {
            // Applies the correction at the end of six frames in a row, then logs the gap that is
            // left.
            for (int i = 0; i < 6; i++)
            {
                RestoreIdealPosition();
                yield return new WaitForEndOfFrame();
            }

            JLog($"CorrectForIdealPosition: {headVerticalPosition.transform.position - Globals.Camera.transform.position}");
        }
    }

    public void RestoreIdealPosition()
    {
        // Keeps only the world y and z of the box-minus-camera gap. With the box at (2, 1.5, 3)
        // and the camera at (0, 1.2, 2.5), the offset is (0, 0.3, 0.5).
        var offset = Vector3.Scale(new Vector3(0, 1, 1), headVerticalPosition.transform.position - Globals.Camera.transform.position);

        VRMainCamera.Rig.Translate(offset, Space.World);

        RefreshPosition(offset);
    }

    void Update()
    {
        if (_needRecenter)
        {
            StartCoroutine(CorrectForIdealPosition());
        }

        if (_hand != null)
        {
            var v = _worldPosition - _hand.position;
            // Moving into rig space lets x be zeroed along the rig's own axis rather than world x.
            // Converting back restores world units, including any rig scale.
            v = VRMainCamera.Rig.InverseTransformVector(v);
            v.x = 0;
            v = VRMainCamera.Rig.TransformVector(v);

            // A zero vector is skipped, so RefreshPosition never gets an empty move.
            if (v.sqrMagnitude > 0)
            {
                VRMainCamera.Rig.Translate(v, Space.World);

                RefreshPosition(v);
            }
        }
        else if (_checkIdealPositionAtStart && headVerticalPosition != null)
        {
            // Corrects only when the camera has left the box, so small head movement inside it is
            // left alone.
            if (!headVerticalPosition.bounds.Contains(VRMainCamera.Main.transform.position))
            {
                RestoreIdealPosition();
            }
        }
    }

    void OnDestroy()
    {
        // Checked first because the singleton or service may already be gone when this object is
        // destroyed.
        if (JMonoSingleton<StateManager>.Exists)
        {
            JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").RemoveListener(this);
        }

        if (JServices.Exists<IVRRendering>())
        {
            JServices.Get<IVRRendering>().OnPresenceChanged -= OnPresenceChanged;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(Vector3.zero, grabDistance);

    }

    void RefreshPosition(Vector3 offset)
    {
        // In the "ui" game state the world offset goes to the UI root. In any other state it is
        // turned into rig-local space before it is added to the bike rig offset.
        if (_sm.CurrentStateId == "ui")
        {
            Globals.UiRootPosition += offset;
        }
        else
        {
            Globals.BikeRigPositionOffset += VRMainCamera.Rig.InverseTransformVector(offset);
        }
    }

    private void OnPresenceChanged(bool state)
    {
        // Reacts only when presence is regained, and only while active, since a coroutine can't be
        // started on an inactive object.
        if (state && enabled && gameObject.activeInHierarchy)
        {
            StartCoroutine(CorrectForIdealPosition());
        }
    }

    public void OnEnterState(SingleState state)
    {
        if (state.Id.Contains("main"))
        {
            _checkIdealPositionAtStart = false;
        }
    }
}
