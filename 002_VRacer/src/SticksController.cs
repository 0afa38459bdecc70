/*
 * Reads two sticks, a trigger axis and four face buttons from an input actions wrapper and exposes
 * them through fields and properties. The Awake handlers copy each stick's x and y into a Vector2
 * and into the shared _input array indexed by SticksMap, then raise OnValueChanged once per axis.
 * The canceled handlers zero the same slots, so a released control reads 0. Events arrive only
 * between OnEnable and OnDisable.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class SticksController : MonoBehaviour
{
    private SticksInput controls;

    private Vector2 _leftStick;
    private Vector2 _rightStick;
    /// <summary>
    /// Slots 0 to 4 follow SticksMap order (LH, LV, RH, RV, T); None is 5 and has no slot.
    /// </summary>
    [Range(-1, 1)]
    [SerializeField]
    private float[] _input = new float[5];
    /// <summary>
    /// Each flag is true from its action's performed event until its canceled event.
    /// </summary>
    public bool A, B, X, Y;


    /// <summary>
    /// A stick change produces two calls, horizontal first and then vertical.
    /// </summary>
    public System.Action<SticksMap, float> OnValueChanged;

    public enum SticksMap
    {
        LH,
        LV,
        RH,
        RV,
        T,
        None
    };

    /// <summary>
    /// Expects LH through T, because the array holds only five slots.
    /// </summary>
    public float Value(SticksMap input)
    {
        return _input[(int)input];
    }

    public Vector2 LeftStick => _leftStick;

    public Vector2 RightStick => _rightStick;

    /// <summary>
    /// Slot 4 is SticksMap.T.
    /// </summary>
    public float TriggerStick => _input[4];

    void Awake()
    {
        controls = new SticksInput();
        // For example, a full push to the right reads (1,0) and stores LH 1 and LV 0.
        controls.Player.LeftStick.performed += ctx =>
        {
            _leftStick.x = ctx.ReadValue<Vector2>().x;
            _leftStick.y = ctx.ReadValue<Vector2>().y;
            _input[(int)SticksMap.LH] = _leftStick.x;
            _input[(int)SticksMap.LV] = _leftStick.y;
            OnValueChanged?.Invoke(SticksMap.LH, _leftStick.x);
            OnValueChanged?.Invoke(SticksMap.LV, _leftStick.y);
        };
        controls.Player.LeftStick.canceled += _ =>
        {
            _leftStick.x = 0;
            _leftStick.y = 0;
            _input[(int)SticksMap.LH] = 0;
            _input[(int)SticksMap.LV] = 0;
            OnValueChanged?.Invoke(SticksMap.LH, _leftStick.x);
            OnValueChanged?.Invoke(SticksMap.LV, _leftStick.y);
        };

        controls.Player.RightStick.performed += ctx =>
        {
            _rightStick.x = ctx.ReadValue<Vector2>().x;
            _rightStick.y = ctx.ReadValue<Vector2>().y;
            _input[(int)SticksMap.RH] = _rightStick.x;
            _input[(int)SticksMap.RV] = _rightStick.y;
            OnValueChanged?.Invoke(SticksMap.RH, _rightStick.x);
            OnValueChanged?.Invoke(SticksMap.RV, _rightStick.y);
        };
        controls.Player.RightStick.canceled += _ =>
        {
            _rightStick.x = 0;
            _rightStick.y = 0;
            _input[(int)SticksMap.RH] = 0;
            _input[(int)SticksMap.RV] = 0;
            OnValueChanged?.Invoke(SticksMap.RH, _rightStick.x);
            OnValueChanged?.Invoke(SticksMap.RV, _rightStick.y);
        };


        controls.Player.TriggerStick.performed += ctx =>
        {
            _input[(int)SticksMap.T] = ctx.ReadValue<float>();
            OnValueChanged?.Invoke(SticksMap.T, _input[(int)SticksMap.T]);
        };
        controls.Player.TriggerStick.canceled += _ =>
        {
            _input[(int)SticksMap.T] = 0;
            OnValueChanged?.Invoke(SticksMap.T, _input[(int)SticksMap.T]);
        };

        controls.Player.A.performed += ctx => A = true;
        controls.Player.B.performed += ctx => B = true;
        controls.Player.X.performed += ctx => X = true;
        controls.Player.Y.performed += ctx => Y = true;
        controls.Player.A.canceled += ctx => A = false;
        controls.Player.B.canceled += ctx => B = false;
        controls.Player.X.canceled += ctx => X = false;
        controls.Player.Y.canceled += ctx => Y = false;
    }

    void OnEnable()
    {
        // Awake runs before OnEnable, so controls already exists here and its handlers start
        // firing from this point.
        controls.Enable();
    }

    void OnDisable()
    {
        controls.Disable();
    }
}
