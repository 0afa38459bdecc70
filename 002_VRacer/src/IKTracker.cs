/*
 * Registers itself as the IIKTracker service and fills a PlayerRemoteState with the local head and
 * hand poses and finger curls. Sending is switched on entering a state of the "ui" state machine,
 * and only turns on for listed states in multiplayer. Without VR, the trackers are cleared so each
 * follows its own transform, and finger values come from the debug sliders.
 */
using System.Collections.Generic;
using UnityEngine;
using Meltetor.VR;
using Meltetor.StateMachines;
using Meltetor;

public class IKTracker : JMonoBehaviour, IService, IIKTracker, IStateListener
{
    [SerializeField] private IKTransformTracker _head;
    [SerializeField] private IKTransformTracker _lHand;
    [SerializeField] private IKTransformTracker _rHand;

    [SerializeField] private bool _send;
    private bool _startedSending;
    /// <summary>
    /// Lift chosen on the first Fill after sending starts so that the head sits at 1.6.
    /// </summary>
    private float _verticalOffset;

    [SerializeField] private List<string> sendUiStates = new List<string>();


    [Range(0, 1)]
    public float leftIndexDebug;
    [Range(0, 1)]
    public float rightIndexDebug;
    [Range(0, 1)]
    public float leftFingerDebug;
    [Range(0, 1)]
    public float rightFingerDebug;
    void Awake()
    {
        RegisterService();
    }

    void Start()
    {
        if(!VRInput.isVR)
        {
            _head.Clear();
            _lHand.Clear();
            _rHand.Clear();
        }

        JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").AddListener(this);
    }


    public void RegisterService()
    {
        JServices.Register<IIKTracker>(this);
    }

    private void OnDestroy()
    {
        JServices.Unregister<IIKTracker>(this);
    }

    public void Clear()
    {
        _startedSending = false;
    }

    public void Fill(PlayerRemoteState remoteState)
    {
        // While not sending, the passed state is left untouched.
        if (!_send) return;

        _head.Refresh();
        _lHand.Refresh();
        _rHand.Refresh();

        // Clear resets this flag, so the next Fill recalibrates from the current head height.
        if (!_startedSending)
        {
            _verticalOffset = 1.6f - _head.transform.localPosition.y;
            _startedSending = true;
        }

        float offset = 0;
        // The head is capped at 1.6. If the first Fill sees the head at y 1.2, _verticalOffset is
        // 0.4. A later head at y 1.5 would reach 1.9, so offset becomes 1.6 − 1.5 − 0.4 = −0.3.
        // The total lift is then 0.1, and the head is sent at 1.6.
        if(_head.transform.localPosition.y + _verticalOffset > 1.6f)
        {
            offset = 1.6f - _head.transform.localPosition.y - _verticalOffset;
        }
        remoteState.leftHand = _lHand.transform.localPosition + (_verticalOffset + offset) * Vector3.up;
        remoteState.leftHandRot = _lHand.transform.localRotation;
        remoteState.rightHand = _rHand.transform.localPosition + (_verticalOffset + offset) * Vector3.up;
        remoteState.rightHandRot = _rHand.transform.localRotation;
        remoteState.head = _head.transform.localPosition + (_verticalOffset + offset) * Vector3.up;
        remoteState.headRot = _head.transform.localRotation;


        if (VRInput.isVR)
        {

            remoteState.leftIndexAngle =  VRInput.GetTrigger(VRInput.Button.IndexLTouch).Value;
            remoteState.rightIndexAngle = VRInput.GetTrigger(VRInput.Button.IndexRTouch).Value;

            remoteState.leftFingerAngle = VRInput.GetTrigger(VRInput.Button.HandLTouch).Value;
            remoteState.rightFingerAngle = VRInput.GetTrigger(VRInput.Button.HandRTouch).Value;
        }
        else
        {
            remoteState.leftIndexAngle = leftIndexDebug;
            remoteState.rightIndexAngle = rightIndexDebug;

            remoteState.leftFingerAngle = leftFingerDebug;
            remoteState.rightFingerAngle= rightFingerDebug;
        }

    }

    public void OnEnterState(SingleState state)
    {
        // Leaving the listed states or single-player mode stops sending and forces recalibration
        // on the next start.
        _send = sendUiStates.Contains(state.Id) && Globals.GameType == GameType.MultiPlayer;
        if (!_send) Clear();
    }
}
