/*
 * Runs the control mode options panel: mode tabs, acceleration and steering choices, chest and
 * stick ranges, and previews of the biker and the leaning range grid. Local PropertyControllers
 * hold each setting, and Awake and Start bind them to widgets and attach handlers that write
 * changes straight into the default input. OnEnable loads the current input state, and OnDisable
 * applies the chosen mode and tears down the previews. Changing a range shows the grid, which
 * Update hides three seconds later while animating the throttle sprite from the same timer.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sequence = DG.Tweening.Sequence;

public class OptionsControlModeController : MonoBehaviour {
    public Vector3 leaningRangeGridPosition;
    public Slider chestRangeSliderSingle;
    public Slider chestRangeSlider;
    public Slider counterSteerRangeSlider;
    public Slider chestControllerSlider;
    public Slider throttleSensitivitySlider;
    public ComboSliderController chestSticks;
    public GameObject motionSicknessWarning;
    public CanvasGroup chestFrame;
    public CanvasGroup counterSteerFrame;
    public float slidersMinAlpha = 0.05f;
    public LeaningRangeGrid grid;
    private LeaningRangeGrid _grid;
    /// <summary>
    /// The grid is created on first use and kept hidden. After OnDisable destroys it, Unity's null
    /// check makes the next access create a new one. When the "ui" state machine is in state
    /// "none", the grid is placed at a fixed offset from the head tracker's tracking reference.
    /// </summary>
    protected LeaningRangeGrid Grid {
        get {
            if (_grid == null) {
                _grid = Instantiate(grid);
                _grid.gameObject.SetActive(false);
                if(StateManager.Instance.GetStateMachine("ui").CurrentStateId == "none") {
                    var h = FindObjectOfType<BikeHeadTracker>();
                    _grid.transform.SetPositionAndRotation(h.trackingReference.TransformPoint(leaningRangeGridPosition), h.trackingReference.rotation);
                }
            }
            return _grid;
        }
    }
    
    private PropertyController<float> chestRange = new PropertyController<float>();
    private PropertyController<float> throttleSensitivity = new PropertyController<float>();
    private PropertyController<float> counterSteerRange = new PropertyController<float>();
    private PropertyController<float> chestController = new PropertyController<float>(-1);
    /// <summary>
    /// Mode starts at -1, which OnDisable reads as never loaded, and in that case it leaves the
    /// input's mode untouched.
    /// </summary>
    private PropertyController<int> mode = new PropertyController<int>(-1);
    private PropertyController<int> useAccelerationHandle = new PropertyController<int>(0);
    private PropertyController<int> handleMode = new PropertyController<int>(0);
    private PropertyController<int> chestAndSticksMode = new PropertyController<int>(0);

    public Toggle[] modeTabs;
    public ComboSliderController accelerationHandleToggle;
    public ComboSliderController steerModeControl;

    public GameObject accelerationHandleTip;

    public GameObject accelerationButton;
    public GameObject chestHandleButtons;

    [Serializable]
    public class ObjectList {
        public List<GameObject> list;
    }

    public ObjectList[] dependent;

    public RawImage throttleDisplay;
    public Transform bikerPosition;
    public Transform bikerHeadLeaning;
    public Transform bikerCounterSteer;
    public Transform bikerVerticalBar;
    private Transform _biker;

    /// <summary>
    /// Time of the last range change; Update uses it both to hide the grid and as the clock for the
    /// throttle animation.
    /// </summary>
    private DateTime _gridShowTime = DateTime.Now;

    private void Awake() {
        mode.OnValueChanged += RefreshTabs;
        // Tab i selects mode i, so tab order must match the mode numbers and the dependent lists.
        for (int i = 0; i < modeTabs.Length; i++) {
            RadioBinder.Bind(modeTabs[i].gameObject, mode, i);
        }

        // Index 0 means trigger acceleration and 1 means twist, matching
        // RefreshAccelerationHandleMode.
        accelerationHandleToggle.Bind(useAccelerationHandle, new Vector2Int(0, 1),
            new[] {
                LocalizationManager.Instance.Get("options.accelerateWithTrigger"),
                LocalizationManager.Instance.Get("options.accelerateWithTwist")
            });
        useAccelerationHandle.OnValueChanged += RefreshAccelerationHandleMode;

        steerModeControl.Bind(handleMode, new Vector2Int(0, 1),
            new[] {
                LocalizationManager.Instance.Get("options.counter steer"),
                LocalizationManager.Instance.Get("options.vertical")
            });
        chestSticks.Bind(chestAndSticksMode, new Vector2Int(0, 2),
            new[] {
                LocalizationManager.Instance.Get("options.chestAndSticks"),
                LocalizationManager.Instance.Get("options.chestOnly"),
                LocalizationManager.Instance.Get("options.sticksOnly")
            });

        // The stored setting is loaded before the handler is attached, so loading it does not
        // write it back. The warning is then set directly and shows only for sticks-only mode 2.
        chestAndSticksMode.Value = LocalSettingsManager.Instance.Settings.chestAndSticks.Value;
        chestAndSticksMode.OnValueChanged += x => {
            LocalSettingsManager.Instance.Settings.chestAndSticks.Value = x;
            motionSicknessWarning.SetActive(x == 2);
        };
        motionSicknessWarning.SetActive(chestAndSticksMode.Value == 2);
        handleMode.OnValueChanged += RefreshVerticalHandleBar;
    }

    private void OnEnable() {
        if (InputController.Exists && InputController.Instance.DefaultInput != null) {
            mode.Value = InputController.Instance.DefaultInput.mode;

            useAccelerationHandle.Value = InputController.Instance.DefaultInput.useAccelerationHandle ? 1 : 0;
            // This is also called directly, so the acceleration button and input flag match the
            // loaded value.
            RefreshAccelerationHandleMode(useAccelerationHandle.Value);
            handleMode.Value = InputController.Instance.DefaultInput.controllerVertical ? 1 : 0;
        }
        RefreshBiker();
    }

    private void OnDisable() {
        if (_biker != null) {
            Destroy(_biker.gameObject);
        }
        if(_grid != null) {
            // The shared mesh is destroyed explicitly, because destroying the object does not
            // destroy a mesh it references.
            if(_grid.GetComponent<MeshFilter>() != null) {
                Destroy(_grid.GetComponent<MeshFilter>().sharedMesh);
            }
            Destroy(_grid.gameObject);
        }

        // Only a mode loaded from the input in OnEnable is written back and applied through Init.
        if (mode.Value != -1) {
            InputController.Instance.DefaultInput.mode = mode.Value;
            InputController.Instance.DefaultInput.Init();
        }
    }

    private void Start() {
        DefaultInput input = InputController.Instance.DefaultInput;
        chestRangeSliderSingle.minValue = input.ChestInput.Range.x;
        chestRangeSliderSingle.maxValue = input.ChestInput.Range.y;
        chestRangeSlider.minValue = input.ChestInput.Range.x;
        chestRangeSlider.maxValue = input.ChestInput.Range.y;
        counterSteerRangeSlider.minValue = input.ControllerInput.Range.x;
        counterSteerRangeSlider.maxValue = input.ControllerInput.Range.y;

        // This is subscribed before the stored balance is assigned, so that assignment can set the
        // alphas. Balance 0 shows the chest frame fully and fades counter steer to
        // slidersMinAlpha, and 1 does the reverse; 0.5 gives both frames 0.525 with the default
        // 0.05.
        chestController.OnValueChanged += x => {
            chestFrame.alpha = Mathf.Lerp(1, slidersMinAlpha, x);
            counterSteerFrame.alpha = Mathf.Lerp(slidersMinAlpha, 1, x);
        };

        chestRange.Value = input.ChestInput.CurrentValue;
        throttleSensitivity.Value = input.twistSensitivity;
        counterSteerRange.Value = input.ControllerInput.CurrentValue;
        chestController.Value = input.chestControllerBalance;

        SliderBinder.Bind(chestRangeSlider.gameObject, chestRange);
        SliderBinder.Bind(throttleSensitivitySlider.gameObject, throttleSensitivity);
        SliderBinder.Bind(chestRangeSliderSingle.gameObject, chestRange);
        SliderBinder.Bind(counterSteerRangeSlider.gameObject, counterSteerRange);
        SliderBinder.Bind(chestControllerSlider.gameObject, chestController);

        // These handlers are attached after the stored values are loaded, so loading neither
        // rewrites the input nor shows the grid. Each change restarts the grid timer and rescales
        // grid axis 0 for the chest, or axes 1 and 2 for counter steer.
        chestRange.OnValueChanged += x => {
            input.ChestInput.CurrentValue = x;
            _gridShowTime = DateTime.Now;
            Grid.Init(0);
            Grid.scale[0] = x;
        };
        counterSteerRange.OnValueChanged += x => {
            input.ControllerInput.CurrentValue = x;
            _gridShowTime = DateTime.Now;
            Grid.Init(1);
            Grid.scale[1] = x;
            Grid.scale[2] = x;
        };
        throttleSensitivity.OnValueChanged += x => {
            input.twistSensitivity = x;
        };
        chestController.OnValueChanged += x => {
            input.chestControllerBalance = x;
        };

        if(StateManager.Instance.GetStateMachine("ui").CurrentStateId == "none") {
            var h = FindObjectOfType<BikeHeadTracker>();
            Grid.transform.SetPositionAndRotation(h.trackingReference.TransformPoint(leaningRangeGridPosition), h.trackingReference.rotation);
        }
    }

    private void Update() {
        if (Grid.gameObject.activeSelf) {
            // The grid disappears three seconds after the last range change.
            if ((DateTime.Now.Subtract(_gridShowTime)).TotalSeconds > 3) {
                Grid.gameObject.SetActive(false);
            }
        }

        // Ping-pongs through 16 sprite columns at 30 steps a second. For example, 0.6 s gives 18,
        // and 18 mod 32 = 18, which reflects to 32 - 18 - 1 = 13; the sequence runs 0..15, then
        // 15..0.
        int speed = 30;
        int tw = 16;
        int roundedTime = (int)Mathf.Round((float)DateTime.Now.Subtract(_gridShowTime).TotalSeconds * speed);
        roundedTime %= 2 * tw;
        roundedTime = roundedTime >= tw ? 2 * tw - roundedTime - 1 : roundedTime;

        // The texture is read as a 16 by 2 grid: the column comes from the step, and the row at
        // 0.5 is used when the acceleration handle is on.
        throttleDisplay.uvRect = new Rect(
            new Vector2(roundedTime * 1f / tw, InputController.Instance.DefaultInput.useAccelerationHandle ? .5f : 0),
            new Vector2(1f / tw, .5f));

        throttleSensitivitySlider.gameObject.SetActive(InputController.Instance.DefaultInput.useAccelerationHandle);
    }

    private void RefreshTabs(int m) {
        // Mode 2 only changes which panels show; it is not applied to the input here.
        if(m != 2) {
            InputController.Instance.DefaultInput.mode = m;
            InputController.Instance.DefaultInput.Init();
        }

        // Objects in dependent[i] are shown only while mode i is selected.
        for (int i = 0; i < dependent.Length; i++) {
            foreach (var o in dependent[i].list) {
                o.SetActive(m == i);
            }
        }

        chestHandleButtons.SetActive(m == 0 || m == 1);

        RefreshBiker();
    }

    void RefreshBiker() {
        if (_biker != null) {
            Destroy(_biker.gameObject);
        }
        if (bikerPosition) {
            Transform target = null;
            // Only modes 0 and 1 have a biker model; in mode 1 the model depends on handleMode,
            // where 1 means vertical bar.
            switch (mode.Value) {
                case 0:
                    target = bikerHeadLeaning;
                    break;
                case 1:
                    target = handleMode.Value == 1 ? bikerVerticalBar : bikerCounterSteer;
                    break;
            }
            if (target) {
                _biker = Instantiate(target, bikerPosition);
                // The new model starts two units below its anchor and rises into place over one
                // second.
                _biker.transform.localPosition = -2 * Vector3.up;
                _biker.DOLocalMove(Vector3.zero, 1f);
            }
        }
    }

    private void RefreshAccelerationHandleMode(int value) {
        accelerationButton.SetActive(value == 0);
        InputController.Instance.DefaultInput.useAccelerationHandle = value == 1;
    }

    private void RefreshVerticalHandleBar(int value) {
        InputController.Instance.DefaultInput.controllerVertical = value == 1;
        RefreshBiker();
    }
}
