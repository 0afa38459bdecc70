/*
 * Tracks a 2D head offset, with x as side and y as forward. In VR it comes from the camera's
 * position relative to trackingReference; otherwise it comes from the mouse or PC input, which
 * also moves the camera rig. The biker's meshes are hidden when the head leaves a visibility box.
 * The game state machine turns the component on only in the states listed in activeStates, and the
 * offset resets to (0, -2) on enable and on disable.
 */
using Meltetor.StateMachines;
using UnityEngine;
using System.Collections.Generic;

public class BikeHeadTracker : MonoBehaviour, IStateListener
{
    [SerializeField] private Vector2 _headPosition;
    public List<string> activeStates = new List<string>();

    private Transform view;
    public HeadTrackingSettingsData headTrackingSettings;
    public Transform trackingReference;
    public ListeningToStates mouseControlStatePattern;

    private StateMachine _gameStateMachine;

    private bool _showBiker;
    private List<SkinnedMeshRenderer> _biker = new List<SkinnedMeshRenderer>();
    public void SetBiker(List<SkinnedMeshRenderer> skinnedMeshRenderers)
    {
        // The old renderers are hidden, the list is swapped, and then ShowBiker true enables the
        // new ones; the off/on toggle is needed because the setter only acts on a change.
        _biker.Clear();
        ShowBiker = false;
        _biker = skinnedMeshRenderers;
        ShowBiker = true;
    }

    public Vector2 HeadPositionClamped
    {
        // x is clamped to [-1, 1] and y to [0, 1].
        get { return new Vector2(Mathf.Clamp(_headPosition.x, -1, 1), Mathf.Clamp01(_headPosition.y)); }
    }

    public Vector2 visibilityRange = new Vector2(1.2f, 0.2f);
    
    public float sideTrackingRange = 0.15f;
    private float forwardTrackingRange = 0.2f;
    
    public float SideClamped => Mathf.Clamp(_headPosition.x, -1, 1);
    /// <summary>
    /// Forward allows values down to -3, so the reset value -2 passes through unclamped.
    /// </summary>
    public float ForwardClamped => Mathf.Clamp(_headPosition.y, -3, 1);

    public bool ShowBiker
    {
        get { return _showBiker; }
        set
        {
            if (_showBiker != value)
            {
                _showBiker = value;
                foreach (var biker in _biker)
                {
                    if (biker != null)
                    {
                        biker.enabled = _showBiker;
                    }
                }
            }
        }
    }


    void Start()
    {
        if (view == null)
        {
            view = Globals.Camera.transform;
        }

        _gameStateMachine = JMonoSingleton<StateManager>.Instance.GetStateMachine("game");
        _gameStateMachine.AddListener(this);
        // The component stays off until OnEnterState enables it for a listed state.
        enabled = false;
    }

    void Update()
    {
        if (JMonoSingleton<VRMeltetorHelper>.Instance.IsVREnabled)
        {
            var viewPos = trackingReference.InverseTransformPoint(view.position);
            // Example: a side offset of 0.075 with range 0.15 gives x = 0.5.
            _headPosition.x = viewPos.x / sideTrackingRange;
            // y is 1 at viewPos.z = 0 and 0 at z = -0.2; the Lerp keeps 90% of the previous value
            // to smooth it.
            _headPosition.y = Mathf.Lerp((forwardTrackingRange + viewPos.z) / forwardTrackingRange, _headPosition.y, 0.9f);
        }
        else
        {
            ReadMouse();
            if (view.transform.IsChildOf(trackingReference))
            {
                // This reverses the VR mapping: y = 1 puts the rig at the reference, and y = 0
                // moves it 0.2 back and 0.1 up.
                view.transform.parent.position = trackingReference.TransformPoint(_headPosition.x * sideTrackingRange,
                    -0.5f * (_headPosition.y - 1) * forwardTrackingRange,
                    (_headPosition.y - 1) * forwardTrackingRange);
            }
        }

        // The biker shows only while the game is unpaused, |x| < 1.2 and y is between -0.2 and
        // 1.2; the reset value y = -2 hides it.
        ShowBiker = Time.timeScale > 0 && Mathf.Abs(_headPosition.x) < visibilityRange.x &&
                    _headPosition.y > -visibilityRange.y && _headPosition.y < 1f + visibilityRange.y;
    }

    private void OnEnable()
    {
        _headPosition = new Vector3(0, -2);
    }

    private void OnDisable()
    {
        _headPosition = new Vector3(0, -2);
        // Forcing ShowBiker true keeps the biker visible whenever tracking is off.
        ShowBiker = true;
    }

    private void ReadMouse()
    {
        if (PCVersion.pcVersion)
        {
            ReadKeyboardPCVersion();
            return;
        }

        if (Input.GetMouseButton(0) && Time.timeScale > 0 &&
            mouseControlStatePattern.states != "all" && mouseControlStatePattern.IsValid(_gameStateMachine.CurrentState)) // in 'all' mode we do not track mouse position even if player presses mouse button
        {
            // Screen width maps to x in [-1, 1] and screen height to y in [0, 1].
            _headPosition.x = 2 * Mathf.Clamp01(Input.mousePosition.x / Screen.width) - 1;
            _headPosition.y = Mathf.Clamp01(Input.mousePosition.y / Screen.height);
        }
        else
        {
            // With no input, both values decay by 10% each frame toward 0.
            _headPosition.x *= 0.9f;
            _headPosition.y *= 0.9f;
        }
    }
    
    private void ReadKeyboardPCVersion()
    {
        Vector2 input = Globals.MainBike.externalHardwareInput.GetInput(ControlMode.Head);
        if (Time.timeScale > 0 &&
            mouseControlStatePattern.states != "all" && mouseControlStatePattern.IsValid(_gameStateMachine.CurrentState) &&
            input.sqrMagnitude > 0) // in 'all' mode we do not track mouse position even if player presses mouse button
        {

            _headPosition.x = input.x;
            // Input y in [-1, 1] maps to [0, 1].
            _headPosition.y = (input.y + 1) / 2;
        }
        else
        {
            _headPosition.x *= 0.9f;
            _headPosition.y *= 0.9f;
        }
    }

    public void OnEnterState(SingleState state)
    {
        // enabled is worked out again on every state entry.
        enabled = activeStates.Contains(state.Id);
    }
}
