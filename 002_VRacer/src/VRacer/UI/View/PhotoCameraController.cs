/*
 * Runs the in-race photo camera UI as a small state machine over Mode. Assigning CurrentMode shows
 * the matching PhotoCameraModeController child, binds capture buttons to TakePhoto only while
 * aiming, and raises OnModeChanged; Start must run before any mode change because the setter reads
 * _photoPanel. Update copies chromatic and vignette values into the preview material, applies zoom
 * to the field of view and, for the menu camera, drops to Off after timeOut idle seconds. Save and
 * share clone a logo canvas carrying a copy of the preview material, render it through
 * PhotoCamera, then destroy the copies and show a message for two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Meltetor;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class PhotoCameraController : MonoBehaviour
    {
        /// <summary>
        /// Links one effect toggle to its panel; the panels are siblings under one parent, so
        /// turning a toggle on shows its panel alone, and the refresh callback marks the photo
        /// review for re-rendering.
        /// </summary>
        [Serializable]
        public class FxToggle
        {
            public Toggle toggle;
            public Transform panel;
            private Action _forceRefresh;

            public void Init(GameObject go, Action forceRefresh)
            {
                _forceRefresh = forceRefresh;
                PhotoFxBase fxBase = panel.GetComponent<PhotoFxBase>();
                // The panel's effect gets the same callback, so changing its own parameters also
                // re-renders the review.
                fxBase.OnChanged = _forceRefresh;
                fxBase.Init();
                toggle.onValueChanged.AddListener((x) =>
                {
                    if (x)
                    {
                        // All other panels off , this on
                        Transform parent = panel.parent;
                        for (int c = 0; c < parent.childCount; c++)
                        {
                            parent.GetChild(c).gameObject.SetActive(parent.GetChild(c) == panel);
                        }

                        _forceRefresh();
                    }
                    else
                    {
                        // If the panel is already hidden when the toggle goes off, the toggle is
                        // set back on, which runs this listener again with true and shows the
                        // panel alone.
                        if (!panel.gameObject.activeInHierarchy)
                        {
                            // Panel was not active
                            toggle.isOn = true; // We want one Fx linked a toggle ON
                        }
                        else
                        {
                            panel.gameObject.SetActive(false);
                            _forceRefresh();
                        }
                    }
                });
            }

            /// <summary>
            /// Turning off an active effect first reactivates its panel, so the off listener takes
            /// its hide-and-refresh path instead of forcing the toggle back on.
            /// </summary>
            public void EnableFx(bool state)
            {
                if (state)
                {
                    // Force turn on if desactivated
                    toggle.isOn = true;
                }
                else
                {
                    // Disableing old fx
                    if (toggle.isOn)
                    {
                        // We force its Panel to stay alive to keep it's parameters
                        panel.gameObject.SetActive(true);
                        toggle.isOn = false;
                    }
                    else
                    {
                        // Simple desactivation
                        panel.gameObject.SetActive(false);
                        _forceRefresh();
                    }
                }
            }
        }

        /// <summary>
        /// SetMode casts UI indices straight to these values, so the order is fixed: Off is 0, Aim
        /// is 2, Animate is 5.
        /// </summary>
        public enum Mode
        {
            Off,
            Menu,
            Aim,
            Review,
            Roll,
            Animate
        }

        /// <summary>
        /// The panel modes by name, for SetMode.
        /// </summary>
        public static class PanelMode
        {
            /// <summary>
            /// Live equals 2, the index that SetMode turns into Aim.
            /// </summary>
            public const int Live = (int)Mode.Aim;
        }

        public event Action<Mode> OnModeChanged;
        public event Action OnExit;

        /// <summary>
        /// _aspect indexes aspects.aspect and the aspect combo; _speed indexes _replaySpeed, from 0
        /// to 4.
        /// </summary>
        private PropertyController<int> _aspect = new PropertyController<int>(0);
        private PropertyController<int> _speed = new PropertyController<int>(0);

        /// <summary>
        /// Index 3 is normal speed; TogglePause switches between index 0 for pause and 3 for play.
        /// </summary>
        private float[] _replaySpeed = new[] { 0f, 0.1f, 0.5f, 1f, 2f };
        private Mode _mode;
        private PhotoCameraModeController[] _controllers;

        [Header("Objects")]
        public PhotoCamera photoCamera;

        public GameObject passthroughPostFx;
        public Canvas photoFxWithLogo;
        public Canvas photoWithLogo;
        public Canvas photoFx;
        public PhotoModeFilters filterList;
        public ComboSelectorController aspectCombo;
        public GameObject viewFrame;
        public GameObject shareMessage;
        public GameObject rollMessage;
        public GameObject exitButton;
        public GameObject mrButton;
        public GameObject saveToRoll;
        public GameObject shareButton;
        public RawImage preview;
        private Material _previewMaterial;
        public Button rollButton;

        [Header("Aspect Ratio")]
        public AspectRatios aspects;

        private IPhotoPanelManager _photoPanel;

        [Header("ChromaticAndVignette")]
        public float _chromaticIntensity;

        public float _vignetteSmoothness;
        public float _vignetteIntensity;

        [Header("Controls")]
        public VRInput.Button[] capture;

        public ComboSliderController replaySpeed;

        /// <summary>
        /// _grabbed counts the handles being held; OnGrab and OnDrop adjust it, and while it is
        /// above zero the idle timer is reset each frame.
        /// </summary>
        [SerializeField] private HandHandle[] _handles;
        private float _zoomDirection;
        public List<FxToggle> fxToggles;
        public PhotoFxColorGrading colorGradingFx;

        public int photoFxLayer = 30;
        public float zoomSpeed = 1f;

        [Header("Debug")]
        [SerializeField]
        private int _grabbed;

        private GameObject _postFxObject;

        [SerializeField]
        private DateTime _lastUsed;

        public float timeOut = 20f;
        private bool _zoomStick;


        /// <summary>
        /// Assigning the current mode again still re-runs every step below and resets the idle
        /// timer.
        /// </summary>
        public Mode CurrentMode
        {
            get => _mode;
            set
            {
                _lastUsed = DateTime.Now;
                _mode = value;
                viewFrame.SetActive(_mode == Mode.Aim || _mode == Mode.Review);
                exitButton.SetActive(_mode != Mode.Off && _mode != Mode.Menu);
                mrButton.SetActive(photoCamera.menuCamera);
                rollButton.gameObject.SetActive(_photoPanel.RollCount > 0);

                if (_controllers == null)
                {
                    // Gathered once, inactive ones included, because every controller but the
                    // current one is kept deactivated.
                    _controllers = GetComponentsInChildren<PhotoCameraModeController>(true);
                }

                foreach (PhotoCameraModeController pcmc in _controllers)
                {
                    // Only the controller whose mode matches is activated; if none matches, every
                    // controller ends up off.
                    bool state = pcmc.mode == _mode;
                    if (!state)
                    {
                        pcmc.gameObject.SetActive(false);
                    }

                    if (state)
                    {
                        pcmc.Activate();
                    }
                }

                // Removing before adding means repeated entries into Aim never attach TakePhoto
                // twice.
                foreach (VRInput.Button t in capture)
                {
                    VRInput.GetTrigger(t).OnPress -= TakePhoto;
                }

                if (_mode == Mode.Aim)
                {
                    foreach (VRInput.Button t in capture)
                    {
                        VRInput.GetTrigger(t).OnPress += TakePhoto;
                    }
                }

                if (_mode == Mode.Review)
                {
                    shareButton.SetActive(true);
                    saveToRoll.SetActive(true);
                }

                OnModeChanged?.Invoke(_mode);
            }
        }

        /// <summary>
        /// Order matters: _photoPanel is set first because the final CurrentMode assignment reads
        /// its RollCount.
        /// </summary>
        private void Start()
        {
            _grabbed = 0;
            _photoPanel = JServices.Get<IPhotoPanelManager>();
            foreach (HandHandle handHandle in _handles)
            {
                handHandle.OnGrab += OnGrab;
                handHandle.OnDrop += OnDrop;
            }

            // The post-effect object lives on photoFxLayer and is hidden for the normal photo
            // render but shown for the review render, so effects appear only on the reviewed
            // picture.
            _postFxObject = new GameObject("_PhotoPostFx");
            _postFxObject.layer = photoFxLayer;
            photoCamera.OnWillRender += () => { _postFxObject.SetActive(false); };
            photoCamera.OnWillRenderForReview += () => { _postFxObject.SetActive(true); };

            // A private copy, so the per-frame SetFloat calls change only this preview; OnDestroy
            // frees it.
            _previewMaterial = Instantiate(preview.material);
            preview.material = _previewMaterial;

            GetComponentInChildren<PhotoFxChromatic>(true).onChromatic += (x) => { _chromaticIntensity = x; };
            GetComponentInChildren<PhotoFxVignette>(true).onVignette += (s, i) =>
            {
                _vignetteIntensity = i;
                _vignetteSmoothness = s;
            };

            for (int c = 0; c < fxToggles.Count; c++)
            {
                fxToggles[c].Init(_postFxObject, () => { photoCamera.ReviewNeedsRefresh = true; });
            }

            shareMessage.SetActive(false);
            rollMessage.SetActive(false);
            // Starting at -1 makes the later assignment of 0 a real change after the handler and
            // combo are bound, so aspects.aspect[0] is applied to the preview frame.
            _aspect.Value = -1;
            _aspect.OnValueChanged += x =>
            {
                photoCamera.PreviewFrame.GetComponent<AspectRatioFitter>().aspectRatio = aspects.aspect[x];
            };
            aspectCombo.Bind(_aspect, aspects.aspectLabels);
            _aspect.Value = 0;

            // The range 0 to 4 matches the five labels and the five entries of _replaySpeed.
            replaySpeed.Bind(_speed, new Vector2Int(0, 4), new[] { "0", "0.1", "0.5", "1", "2" });

            // Example: slider index 2 sets the replay speed to 0.5.
            _speed.OnValueChanged += x => { JServices.Get<IRaceReplayManager>().Speed = _replaySpeed[x]; };

            CurrentMode = Mode.Off;
        }

        private void OnEnable()
        {
            // Only the menu camera follows passthrough; it subscribes and applies the currently
            // wanted state at once.
            if (photoCamera.menuCamera)
            {
                JServices.Get<IPassthrough>().OnActivate += TogglePassthroughPostFx;
                TogglePassthroughPostFx(JServices.Get<IPassthrough>().PassthroughWanted);
            }
        }

        private void OnDisable()
        {
            if (JServices.Exists<IPassthrough>())
            {
                JServices.Get<IPassthrough>().OnActivate -= TogglePassthroughPostFx;
            }
        }

        private void TogglePassthroughPostFx(bool state)
        {
            passthroughPostFx.SetActive(state);
            colorGradingFx.transform.parent.gameObject.SetActive(state);

            // We must apply the current color grading to any context change
            if (state)
            {
                colorGradingFx.MatchCurrent();
            }
        }

        void Update()
        {
            _previewMaterial.SetFloat("_ChromaAmount", _chromaticIntensity);
            _previewMaterial.SetFloat("_VignetteIntensity", _vignetteIntensity);
            _previewMaterial.SetFloat("_VignetteSmoothness", _vignetteSmoothness);

            // Outside Aim and Review the timer stays fresh, so the timeout counts idle time only
            // in those two modes.
            if (CurrentMode != Mode.Aim && CurrentMode != Mode.Review)
            {
                _lastUsed = DateTime.Now;
            }

            if (CurrentMode == Mode.Off)
            {
                return;
            }

            if (_grabbed > 0)
            {
                _lastUsed = DateTime.Now;
            }

            if (photoCamera.menuCamera)
            {
                // We check for last action only in MAIN RECEPTION ONLY (menuCamera)
                if (DateTime.Now.Subtract(_lastUsed).TotalSeconds > timeOut)
                {
                    // Too long inactiv
                    CurrentMode = Mode.Off;
                    return;
                }
            }

            // FOV is normalised over fovLimits, moved by zoomSpeed per second of unscaled time so
            // a paused replay still zooms, clamped to 0..1 and mapped back; with limits 20 to 80
            // and fov 50, nfov is 0.5, and ZoomIn at speed 1 for 0.1 s gives 0.4, a fov of 44.
            if (CurrentMode == Mode.Aim) // ZOOMIN
            {
                if (_zoomStick)
                {
                    _zoomDirection = 0;
                    _zoomStick = false;
                }

                if (_zoomDirection != 0f)
                {
                    _lastUsed = DateTime.Now;
                    float nfov = (photoCamera.fov - photoCamera.fovLimits.x) /
                                 (photoCamera.fovLimits.y - photoCamera.fovLimits.x);
                    nfov = Mathf.Clamp01(nfov + _zoomDirection * zoomSpeed * Time.unscaledDeltaTime);
                    photoCamera.fov =
                        Mathf.Lerp(photoCamera.fovLimits.x, photoCamera.fovLimits.y, nfov);
                }
            }
        }

        void OnDestroy()
        {
            Destroy(_previewMaterial);
            // Capture buttons are unhooked only while VRInput still exists, since leaving Aim
            // through destruction skips the setter's removal.
            if (VRInput.Exists)
            {
                foreach (VRInput.Button t in capture)
                {
                    VRInput.GetTrigger(t).OnPress -= TakePhoto;
                }
            }


            Destroy(_postFxObject);
        }


        void OnGrab()
        {
            _grabbed++;
        }

        void OnDrop()
        {
            _grabbed--;
        }

        /// <summary>
        /// The index follows the Mode order; 2 enters Aim, the value PanelMode.Live names.
        /// </summary>
        public void SetMode(int index)
        {
            CurrentMode = (Mode)index;
        }

        /// <summary>
        /// A direction of -1 narrows the field of view; it holds until ZoomStop or another zoom
        /// call.
        /// </summary>
        public void ZoomIn()
        {
            _lastUsed = DateTime.Now;
            _zoomDirection = -1;
        }

        public void ZoomOut()
        {
            _lastUsed = DateTime.Now;
            _zoomDirection = 1;
        }

        public void ZoomStop()
        {
            _lastUsed = DateTime.Now;
            _zoomDirection = 0;
        }

        public void TurnOn()
        {
            CurrentMode = Mode.Aim;
        }

        /// <summary>
        /// Also bound to the capture buttons while aiming; the refresh flag makes the camera
        /// re-render the review image.
        /// </summary>
        public void TakePhoto()
        {
            _lastUsed = DateTime.Now;
            photoCamera.ReviewNeedsRefresh = true;
            CurrentMode = Mode.Review;
        }

        /// <summary>
        /// A running replay pauses at index 0; a paused one resumes at index 3, normal speed, not
        /// the speed used before.
        /// </summary>
        public void TogglePause()
        {
            float speed = JServices.Get<IRaceReplayManager>().Speed;
            _speed.Value = speed > 0 ? 0 : 3;
        }

        public void SaveToInGameRoll()
        {
            _lastUsed = DateTime.Now;
            Canvas can = PrepareLogo(photoFx, out Material mat);
            // The canvas clone and material copy stay alive until RenderToRoll calls back, and are
            // destroyed there.
            photoCamera.RenderToRoll(can, () =>
            {
                rollMessage.SetActive(true);
                Destroy(can.gameObject);
                Destroy(mat);
                Sequence s = DOTween.Sequence();
                s.AppendInterval(2);
                s.AppendCallback(() => { rollMessage.SetActive(false); });
            });
        }

        public void Share()
        {
            _lastUsed = DateTime.Now;
            Canvas can = PrepareLogo(photoFxWithLogo, out Material mat);
            // Same flow as saving, but with the logo template and the media library as target.
            photoCamera.RenderToMediaLibrary(can, () =>
            {
                Destroy(can.gameObject);
                Destroy(mat);
                shareMessage.SetActive(true);
                Sequence s = DOTween.Sequence();
                s.AppendInterval(2);
                s.AppendCallback(() => { shareMessage.SetActive(false); });
            });
        }

        // WARNING : This method is called by esternal class !!
        public void ShareFromRoll(Texture2D tex)
        {
            // Here the clone is destroyed right after ShareFromRoll returns, and the idle timer is
            // not reset.
            Canvas can = PrepareLogo(photoWithLogo, out Material mat);
            photoCamera.ShareFromRoll(can, tex);
            Destroy(can.gameObject);
            Destroy(mat);
            shareMessage.SetActive(true);
            Sequence s = DOTween.Sequence();
            s.AppendInterval(2);
            s.AppendCallback(() => { shareMessage.SetActive(false); });
        }

        /// <summary>
        /// Clones a template canvas, moves it far below the scene, and gives each texture-less
        /// RawImage using the preview shader a copy of the live preview material, so the output
        /// carries the current chromatic and vignette values; instance holds the last copy made, or
        /// null, and the caller destroys it with the canvas.
        /// </summary>
        private Canvas PrepareLogo(Canvas template, out Material instance)
        {
            instance = null; // By Default

            Canvas can = Instantiate(template);
            can.transform.position = -1100 * Vector3.up; // To Hide Rendered Billboards
            RawImage[] images = can.GetComponentsInChildren<RawImage>();
            foreach (RawImage image in images)
            {
                if (image.texture == null && image.material.shader == _previewMaterial.shader)
                {
                    instance = Instantiate(_previewMaterial); // Copy the material (and its settings)
                    image.material = instance; // And assign
                }
            }

            // The first text, active or not, receives the player's profile name.
            TextMeshProUGUI pseudoTextInput = can.GetComponentInChildren<TextMeshProUGUI>(true);
            if (pseudoTextInput != null)
            {
                pseudoTextInput.text = Globals.Profile.name;
            }

            return can;
        }

        public void Retry()
        {
            CurrentMode = Mode.Aim;
        }

        /// <summary>
        /// The menu camera reports exit at once; otherwise the canvas hides and cleanup runs half a
        /// second later in DoExit.
        /// </summary>
        public void Exit()
        {
            CurrentMode = Mode.Off;
            if (photoCamera.menuCamera)
            {
                OnExit?.Invoke();
            }
            else
            {
                StartCoroutine(DoExit());
            }
        }

        [ContextMenu("ForceUngrab")]
        public void Ungrab()
        {
            foreach (HandHandle pickupable in _handles)
            {
                pickupable.Ungrab();
            }
        }

        /// <summary>
        /// After the delay, held handles are released and the camera disposed before OnExit fires.
        /// </summary>
        private IEnumerator DoExit()
        {
            GetComponentInChildren<Canvas>().enabled = false;
            yield return new WaitForSeconds(0.5f);
            Ungrab();
            photoCamera.Dispose();
            OnExit?.Invoke();
        }
    }
}
