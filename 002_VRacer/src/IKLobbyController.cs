/*
 * Drives a remote player's lobby avatar from a networked PlayerRemoteState. PreInit stores the
 * state and player id, disables the other animation components and detaches the head and hand
 * targets into the parent. It then points VRIK at those targets, and Init enables VRIK and this
 * component; _vrik is null until PreInit runs. Each Update eases the targets and finger curls
 * toward the state, runs the VRIK solver manually and poses both hands. It also shows the voice
 * indicator while the matching Speaker plays. OnDestroy removes the detached targets.
 */
using UnityEngine;
using Photon.Pun;
using JetBrains.Annotations;
using RootMotion.FinalIK;
using Photon.Voice.Unity;
using Meltetor;

public class IKLobbyController : JMonoBehaviour
{
    private PlayerRemoteState _state;
    
    private VRIK _vrik;
    private FullBodyBipedIK _ik;
    [SerializeField] private Transform _head;
    [SerializeField] private Transform _lHand;
    [SerializeField] private Transform _rHand;

    [SerializeField] private GameObject _voiceIndicator;
    

    [SerializeField] private Vector3[] _defaultPose;
    [SerializeField] private int _playerId;

    [SerializeField] private Speaker _speaker;

    /// <summary>
    /// Fraction of the remaining gap closed each frame, not scaled by deltaTime. At 0.3, 70% of the
    /// gap is left after one frame and about 49% after two.
    /// </summary>
    [SerializeField] private float _dampening = 0.3f;

    /// <summary>
    /// Frames to wait before following the state. From 2, the first Update only counts down to 1.
    /// The second counts down to 0 and runs the solver. Easing toward the state starts on the
    /// third.
    /// </summary>
    private int _firstFrame = 2;

    

    [Range(0,1)]
    public float leftIndexAngle;
    [Range(0, 1)]
    public float leftFingerAngle;
    [Range(0, 1)]
    public float rightIndexAngle;
    [Range(0, 1)]
    public float rightFingerAngle;
    void Update()
    {
        if (_vrik != null && _vrik.enabled)
        {
            if(_firstFrame > 0)
            {
                _firstFrame--;
            }
            else
            {
                _head.localPosition = Vector3.Lerp(_head.localPosition, _state.head, _dampening);
                _lHand.localPosition = Vector3.Lerp(_lHand.localPosition, _state.leftHand, _dampening);
                _rHand.localPosition = Vector3.Lerp(_rHand.localPosition, _state.rightHand, _dampening);

                _head.localRotation = Quaternion.Slerp(_head.localRotation, _state.headRot, _dampening);
                _lHand.localRotation = Quaternion.Slerp(_lHand.localRotation, _state.leftHandRot, _dampening);
                _rHand.localRotation = Quaternion.Slerp(_rHand.localRotation, _state.rightHandRot, _dampening);
                
                leftIndexAngle = Mathf.Lerp(leftIndexAngle, _state.leftIndexAngle, _dampening);
                rightIndexAngle = Mathf.Lerp(rightIndexAngle, _state.rightIndexAngle, _dampening);
                leftFingerAngle = Mathf.Lerp(leftFingerAngle, _state.leftFingerAngle, _dampening);
                rightFingerAngle = Mathf.Lerp(rightFingerAngle, _state.rightFingerAngle, _dampening);
            }

            if (_firstFrame == 0) 
            { 
                _vrik.UpdateSolverExternal();
            }


            // Finger inputs in 0..1 map to 0..80 degrees; for example, 0.5 curls the fingers 40°.
            const float maxAngle = 80;
            IKPose.HandPose(_ik, maxAngle * leftIndexAngle, maxAngle * leftFingerAngle, true);
            IKPose.HandPose(_ik, maxAngle * rightIndexAngle, maxAngle * rightFingerAngle, false);


            // Gestion de l'UI d'écoute;
            if (_speaker == null)
            {
                // The Speaker is searched for on every frame until one with this player id is
                // found.
                foreach (Speaker speaker in FindObjectsOfType<Speaker>())
                {
                    if (speaker.playerId == _playerId)
                    {
                        _speaker = speaker;
                        break;
                    }
                }

                // The indicator may start inactive, so inactive children are included in the
                // search.
                VoiceIndicator v = GetComponentInChildren<VoiceIndicator>(true);
                if(v != null)
                {
                    _voiceIndicator = v.gameObject;
                }
            }

            if(_speaker != null && _voiceIndicator != null)
            {
                _voiceIndicator.SetActive(_speaker.IsPlaying);
            }
        }
    }

    private void OnDestroy()
    {
        // The targets were moved out of this hierarchy in PreInit, so they must be destroyed
        // separately.
        Destroy(_head.gameObject);
        Destroy(_lHand.gameObject);
        Destroy(_rHand.gameObject);
    }

    public void PreInit(PlayerRemoteState state, int playerId)
    {
        _playerId = playerId;
        _state = state;

        BikerController bikerController = GetComponent<BikerController>();
        if (bikerController != null)
        {
            bikerController.enabled = false;
        }

        IKPoseCharacter iKPose = GetComponent<IKPoseCharacter>();
        if (iKPose != null)
        {
            iKPose.enabled = false;
        }

        FullBodyBipedIK fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        if (fullBodyBipedIK != null)
        {
            fullBodyBipedIK.enabled = false;
        }

        // The object must have an Animator, or this line fails.
        GetComponent<Animator>().enabled = false;

        // The targets are moved out of the avatar hierarchy so that moving the solved bones does
        // not drag them along.
        _head.parent = transform.parent;
        _lHand.parent = transform.parent;
        _rHand.parent = transform.parent;

        _vrik = GetComponent<VRIK>();
        // The FullBodyBipedIK stays disabled but is still used as the rig for hand posing.
        _ik = GetComponent<FullBodyBipedIK>();

        _vrik.solver.leftArm.target = _lHand;
        _vrik.solver.rightArm.target = _rHand;

        _vrik.solver.spine.headTarget = _head;

    }

    [ContextMenu("Init")]
    public void Init()
    {
        _vrik.enabled = true;
        enabled = true;
    }
}
