/*
 * Aims the spray gun and turns controller input into decal editor actions. In VR the aim pose lags
 * behind the hand through distance- and angle-based smoothing, and it holds still while the
 * trigger is pressed. A raycast places a marker where the aim meets the chosen layers. Without VR
 * the aim comes from the mouse through the UI camera. Trigger, undo, redo, rotate and grip-scale
 * inputs are routed to the decal editor, DecalManager and the scene's DecalProjector.
 */
using DG.Tweening;
using Meltetor;
using Meltetor.VR;
using UnityEngine;

namespace Livery
{
public class SprayGunPointer : MonoBehaviour, ISmoothPointer
{
    /// <summary>
    /// Only colliders on these layers can stop the aim ray and place the target marker.
    /// </summary>
    public LayerMask layers;
    
    private VRTrigger _trigger;
    private VRTrigger _undo;
    private VRTrigger _redo;
    private VRTrigger _scaleTrigger;
    private VRTrigger _rotateLeft;

    private VRTrigger _rotateRight;

    /// <summary>
    /// The x value is the lerp weight per physics step for small motions, and the y value is the
    /// weight for large ones.
    /// </summary>
    public Vector2 smoothing = new Vector2(.01f,.1f);
    
    private Vector3 _pointerOrigin;
    private Quaternion _pointerDirection;

    /// <summary>
    /// Grip scaling multiplies a projector scale by 1 + speed × grip value on each physics step.
    /// </summary>
    public float projectorScaleSpeed = 1.01f;
    
    private DecalProjector _projector;
    /// <summary>
    /// Marker moved to the ray's hit point; it is unparented on enable so it stays in world space.
    /// </summary>
    public Renderer target;
    public Vector3 PointerOrigin
    {
        get
        {
            // A disabled pointer reports an origin far along world forward and an identity
            // rotation.
            if (!enabled)
                return 10000*Vector3.forward;
            if (!_isVR)
            {
                return Globals.UICamera.ScreenPointToRay(Input.mousePosition).origin;
            }
            else
                return _pointerOrigin;
        }
    }

    public Quaternion PointerDirection
    {
        get
        {
            if (!enabled)
                return Quaternion.identity;
            if (!_isVR)
                return Quaternion.LookRotation(Globals.UICamera.ScreenPointToRay(Input.mousePosition).direction);
            else
                return _pointerDirection;
        }
    }

    private bool _isVR;
    public void Init(bool leftHand)
    {
        // Trigger, rotation and grip scaling come from the hand the flag selects, and undo and
        // redo from the other hand. Init then enables the component, which runs OnEnable with the
        // triggers already fetched.
        _isVR = VRInput.isVR;
        if (VRInput.isVR)
        {
            _trigger = VRInput.GetTrigger(leftHand ? VRInput.Button.HAND_LEFT_TRIGGER : VRInput.Button.HAND_RIGHT_TRIGGER);
            _undo = VRInput.GetTrigger(!leftHand ? VRInput.Button.HAND_LEFT_SECONDARY : VRInput.Button.HAND_RIGHT_SECONDARY);
            _redo = VRInput.GetTrigger(!leftHand ? VRInput.Button.HAND_LEFT_TERTIARY : VRInput.Button.HAND_RIGHT_TERTIARY);
            
            _rotateLeft = VRInput.GetTrigger(leftHand ? VRInput.Button.HAND_LEFT_SECONDARY : VRInput.Button.HAND_RIGHT_SECONDARY);
            _rotateRight = VRInput.GetTrigger(leftHand ? VRInput.Button.HAND_LEFT_TERTIARY : VRInput.Button.HAND_RIGHT_TERTIARY);
            
            _scaleTrigger = VRInput.GetTrigger(leftHand ? VRInput.Button.HAND_LEFT_GRAB : VRInput.Button.HAND_RIGHT_GRAB);
        }

        _projector = FindObjectOfType<DecalProjector>();

        enabled = true;
    }

    void Awake()
    {
        // The pointer stays disabled until Init, so no input is handled before a hand is chosen.
        enabled = false;
    }

    void OnEnable()
    {
        
        if (target)
        {
            target.gameObject.SetActive(true);
            target.transform.SetParent(null);
        }



        _pointerOrigin = transform.position;
        _pointerDirection = transform.rotation;
        
        // The triggers are set only in VR, so without VR nothing is subscribed here.
        if (_trigger != null)
        {
            _trigger.OnPress += TriggerPressed;
            _undo.OnPress += UndoPressed;
            _redo.OnPress += RedoPressed;
            _rotateLeft.OnPress += RotateLeft;
            _rotateRight.OnPress += RotateRight;
        }
    }

    void OnDisable()
    {
        if (target)
            target.gameObject.SetActive(false);

        if (_trigger != null)
        {
            _trigger.OnPress -= TriggerPressed;
            _undo.OnPress -= UndoPressed;
            _redo.OnPress -= RedoPressed;
            _rotateLeft.OnPress -= RotateLeft;
            _rotateRight.OnPress -= RotateRight;
        }
    }

    private void Update()
    {
        // In the Editor without VR, the P key stands in for the trigger.
        if (Application.isEditor && !VRInput.isVR && Input.GetKeyDown(KeyCode.P))
            TriggerPressed();
    }

    public Vector3 pointPosition;
    public float pointRotation;
    public DecalEditorSettingsController editorSettingsController;
    void FixedUpdate()
    {
        // Grip values within ±0.1 are ignored. For example, scaleX 0.1 with grip 0.5 and speed
        // 1.01 becomes 0.1 × 1.505 = 0.1505, clamped to scaleLimits.
        if (_scaleTrigger !=null && Mathf.Abs(_scaleTrigger.Value) > .1f)
        {
            // Aspect is taken before scaling, so NORMAL mode keeps the height-to-width ratio while
            // X changes.
            float aspect = _projector.scaleY/_projector.scaleX;
            switch (editorSettingsController.scaleMode)
            {
                    case DecalEditorSettingsController.ScaleMode.NORMAL:
                        _projector.scaleX = Mathf.Clamp(_projector.scaleX * (1 + projectorScaleSpeed * _scaleTrigger.Value), _projector.scaleLimits.x, _projector.scaleLimits.y);
                        _projector.scaleY = aspect * _projector.scaleX;
                        break;
                    
                    case DecalEditorSettingsController.ScaleMode.UN_LOCK:
                        _projector.scaleX = Mathf.Clamp(_projector.scaleX * (1 + projectorScaleSpeed * _scaleTrigger.Value), _projector.scaleLimits.x, _projector.scaleLimits.y);
                        break;
                    
                    
                    case DecalEditorSettingsController.ScaleMode.ASPECT:
                        _projector.scaleY = Mathf.Clamp(_projector.scaleY * (1 + projectorScaleSpeed * _scaleTrigger.Value), _projector.scaleLimits.x, _projector.scaleLimits.y);
                        break;
            }
        }

        // No smoothing is applied when the editor controller is absent, in cleaner mode, or in
        // Filter edit mode; the aim then follows the transform exactly.
        if (JMonoSingleton<DecalEditorController>.Exists == false || 
            JMonoSingleton<DecalEditorController>.Instance.mode.Value==DecalEditorController.DecalMode.CLEANER ||
            JMonoSingleton<DecalEditorController>.Instance.editMode == DecalEditorController.DecalEditMode.Filter)
        {
            _pointerOrigin = transform.position;
            _pointerDirection = transform.rotation;
        }
        else if (_trigger == null || _trigger.Value == 0)
        {
            //Smoothing
            float smoothDegree;
            
            // Smoothing runs only while the trigger is released, so the aim holds still during a
            // spray. For position, a jump of .02 gives (.02 − .01) / .02 = .5, which squared is
            // .25 and blends at lerp(.01, .1, .25) = .0325 of the way toward the hand.
            smoothDegree = Mathf.Clamp01((transform.position-_pointerOrigin).magnitude - positionSmoothingRadius.x) / (positionSmoothingRadius.y - positionSmoothingRadius.x);
            _pointerOrigin = Vector3.Lerp(_pointerOrigin,transform.position, Mathf.Lerp(smoothing.x,smoothing.y,smoothDegree*smoothDegree));
            // For direction, an angle of 4° gives (4 − 3) / 2 = .5, which produces the same .0325
            // blend. Below 3° the blend is .01, so small tremors barely move the aim.
            smoothDegree = Mathf.Clamp01((Vector3.Angle(_pointerDirection*Vector3.forward,transform.forward) - rotationSmoothingAngle.x) / (rotationSmoothingAngle.y - rotationSmoothingAngle.x));
            _pointerDirection = Quaternion.Slerp(_pointerDirection,transform.rotation, Mathf.Lerp(smoothing.x,smoothing.y,smoothDegree*smoothDegree));
        }
    }

    public Vector2 positionSmoothingRadius = new Vector2(.01f, .03f);
    public Vector2 rotationSmoothingAngle = new Vector2(3, 5);
    private void LateUpdate()
    {
        RaycastHit info;

        // The ray is cast up to 100 units from the smoothed pose.
        if (Physics.Raycast(new Ray(_pointerOrigin,_pointerDirection*Vector3.forward), out info, 100, layers))
        {
            if (target)
            {
                target.enabled = true;
                target.transform.position = info.point;
            }
        }
        else
        {
            // On a miss the smoothed pose snaps to the hand and the marker is hidden, so smoothing
            // restarts from the hand.
            _pointerOrigin = transform.position;
            _pointerDirection = transform.rotation;
            if (target)
                target.enabled = false;
        }
    }

    void TriggerPressed()
    {
        JMonoSingleton<DecalEditorController>.Instance.DoAction();
    }

    void UndoPressed()
    {
        DecalManager.Instance.Undo();
    }

    void RedoPressed()
    {
        DecalManager.Instance.Redo();
    }

    void RotateLeft()
    {
        // Each press turns the projector by a 90° step.
        _projector.stepRotation -= 90;
    }

    void RotateRight()
    {
        _projector.stepRotation += 90;
    }

}
}
