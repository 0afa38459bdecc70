/*
 * Drives the decal editor's settings panel by turning slider moves, toggles and pointer drags into
 * scale, ratio, rotation, mirror and filter changes on the scene's DecalProjector, and by copying
 * the projector back into a preview image every frame. Start wires the UI controls and pushes
 * their starting state. Update applies the active rotate and ratio drags, and LateUpdate refreshes
 * undo and redo, the ratio tool angle and the preview. Each Start/End method pair must bracket a
 * drag, because it sets the flags and anchor points that Update reads. A library item change
 * resets scale, mirror and rotation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Meltetor.UI;
using Meltetor.VR;

namespace Livery
{
    public class DecalEditorSettingsController : MonoBehaviour
    {
        /// <summary>
        /// Scale written to both axes whenever the library item changes.
        /// </summary>
        public float defaultScale = 0.1f;
        public Vector2 scaleLimits = new Vector2(0.01f, 10f);
        public Toggle mirrorToggle;
        public Toggle alignToggle;
        public Toggle backfaceToggle;
        public Slider horizontal;

        /// <summary>
        /// Scene DecalProjector that the scale, mirror, rotation and alignment edits write to; if
        /// it is still null, OnLibraryItemChanged looks it up again.
        /// </summary>
        private DecalProjector _projector;

        /// <summary>
        /// Maps how far the scale slider sits from its centre (0 to 1) to a multiplier; below the
        /// centre the reciprocal is used.
        /// </summary>
        public AnimationCurve scaleCurve;

        public float ratioToolDistance = 100f;

        public RawImage decal;
        public Transform decalContainer;

        public Transform ratioTool;
        public ComboSliderController filterMode;
        public Toggle editFilterModeToggle;
        public UIEvents undo;
        public UIEvents redo;
        /// <summary>
        /// Angle in degrees, -90 to 90, shown on the ratio tool. It follows the pointer during a
        /// ratio drag and is otherwise derived from the projector's scaleX/scaleY.
        /// </summary>
        float _ratioAngle;
        public Image horizontalScale;
        public Image verticalScale;

        VRInputModule _input;


        AspectRatioFitter _aspectRatioFitter;

        public GameObject[] hideInPaintMode;

        /// <summary>
        /// Scale slider value; 0.5 is the neutral centre that ReleaseScaler snaps back to.
        /// </summary>
        public PropertyController<float> h = new PropertyController<float>(0.5f);

        public static class ScaleMode { public const int NORMAL = 0, UN_LOCK = 1, ASPECT = 2; } // values of scaleMode
        public int scaleMode;
        /// <summary>
        /// Set by ReleaseScaler so that the next slider change is handled as the snap-back rather
        /// than as a scale edit.
        /// </summary>
        bool _release;
        /// <summary>
        /// scaleX captured on the first slider change of a drag; -1 means there is no baseline yet,
        /// so the next change captures one.
        /// </summary>
        float _releasedScaleX = -1f;
        /// <summary>
        /// scaleY/scaleX kept while scaling, so modes 0 and 2 can derive Y from X.
        /// </summary>
        float _scaleRatio = 1f;
        /// <summary>
        /// Pointer position, in decalContainer space, where the current rotate or ratio drag began.
        /// </summary>
        Vector3 _hitRotater;
        bool _rotate;
        int _initialRotation;
        bool _changeRatio;
        /// <summary>
        /// Larger of scaleX and scaleY when a ratio drag starts; the longer side stays at this size
        /// for the whole drag.
        /// </summary>
        float _initialScaleWhenChangingRatio;
        /// <summary>
        /// Cache for ComputeRatioAngleFromRatio, so the bisection reruns only when the projector's
        /// ratio changes.
        /// </summary>
        float _lastRatio = 1f;
        public AnimationCurve ratioCurve;

        /// <summary>
        /// Value 2 is the third filter option, labelled custom in Start, and only that value shows
        /// the edit toggle. Leaving custom turns editing off, and entering it while
        /// currentCustomFilter is 0 turns editing on at once.
        /// </summary>
        void OnFilterModeChanged(int value)
        {
            editFilterModeToggle.gameObject.SetActive(value == 2);
            if (value != 2)
            {
                editFilterModeToggle.isOn = false;
            }
            if (value == 2 && DecalManager.Instance.currentCustomFilter == 0u)
            {
                editFilterModeToggle.isOn = true;
            }
        }

        void Start()
        {
            editFilterModeToggle.gameObject.SetActive(false);
            // The edit toggle switches DecalEditorController between FilteringUnits editing and no
            // edit mode.
            editFilterModeToggle.onValueChanged.AddListener(x =>
            {
                DecalEditorController.Instance.editMode = x ? DecalEditorController.DecalEditMode.FilteringUnits : DecalEditorController.DecalEditMode.None;
            });
            DecalEditorController.Instance.filterMode.OnValueChanged += OnFilterModeChanged;
            string[] texts = { LocalizationManager.Instance.Get("liveryEditor.all"), LocalizationManager.Instance.Get("liveryEditor.single part"), LocalizationManager.Instance.Get("liveryEditor.custom") };
            // Binds the combo slider to the shared filterMode over values 0 to 2, with the three
            // localized labels in that order.
            filterMode.Bind(DecalEditorController.Instance.filterMode, new Vector2Int(0, 2), texts);
            _aspectRatioFitter = decal.GetComponent<AspectRatioFitter>();

            if (VRInput.isVR)
            {
                // In VR the hit point comes from the VR input module; otherwise _input stays null
                // and HitPosition falls back to a mouse ray.
                _input = EventSystem.current.currentInputModule as VRInputModule;
            }

            _projector = FindObjectOfType<DecalProjector>();
            SliderBinder.Bind(horizontal.gameObject, h);
            // Values above 0.5 grow the decal and values below shrink it, relative to the baseline
            // captured on the first change after a release. Example with scaleCurve(1) = 3: slider
            // 1 gives j = 3 and slider 0 gives j = 1/3. In mode 0, a baseline scaleX of 0.1 with
            // ratio 2 and slider 1 becomes scaleX 0.3 and scaleY 0.6.
            h.OnValueChanged += _ =>
            {
                if (_release)
                {
                    _release = false;
                    _releasedScaleX = -1;
                    return;
                }
                if (_releasedScaleX < 0)
                {
                    _releasedScaleX = _projector.scaleX;
                    _scaleRatio = _projector.scaleY / _projector.scaleX;
                }
                float j = _ > 0.5f ? scaleCurve.Evaluate((_ - 0.5f) * 2f) : 1f / scaleCurve.Evaluate((0.5f - _) * 2f);
                // Mode 0 scales both axes and keeps the ratio, mode 1 scales only X, and mode 2
                // sets Y to the stored ratio times the current X times j.
                switch(scaleMode)
                {
                    case 0:
                        _projector.scaleX = _releasedScaleX * j;
                        _projector.scaleY = _scaleRatio * _projector.scaleX;
                        break;
                    case 1:
                        _projector.scaleX = _releasedScaleX * j;
                        break;
                    case 2:
                        _projector.scaleY = _scaleRatio * _projector.scaleX * j;
                        break;
                }
            };
            // Each toggle is set to one state, given its listener, then set to the other, so the
            // listener fires once and pushes the starting value. Mirror and align start off;
            // backface starts checked, which writes backface = false.
            if (mirrorToggle)
            {
                mirrorToggle.isOn = true;

                mirrorToggle.onValueChanged.AddListener(x =>
                {
                    DecalManager.Instance.projectorDecal.mirror = x;
                });
                mirrorToggle.isOn = false;
            }
            if (alignToggle)
            {
                alignToggle.isOn = true;
                alignToggle.onValueChanged.AddListener(x =>
                {
                    _projector.orthogonal = x;
                });
                alignToggle.isOn = false;
            }
            if (backfaceToggle)
            {
                backfaceToggle.isOn = false;
                backfaceToggle.onValueChanged.AddListener(x =>
                {
                    DecalManager.Instance.projectorDecal.backface = !x;
                });
                backfaceToggle.isOn = true;
            }

            if(DecalEditorController.Exists)
            {
                DecalEditorController.Instance.mode.OnValueChanged += OnModeChanged;
            }
            DecalManager.Instance.OnLibraryItemChanged += OnLibraryItemChanged;
            // Runs both handlers once, so the projector defaults and panel visibility are in place
            // before any event arrives.
            OnLibraryItemChanged();
            OnModeChanged(DecalEditorController.Instance.mode.Value);
        }

        void LateUpdate()
        {
            undo.SetInteractable(DecalManager.Instance.CanUndo);
            redo.SetInteractable(DecalManager.Instance.CanRedo);
            // Outside a ratio drag the tool angle is recomputed from the projector, so slider
            // scaling and resets also move the tool.
            if (!_changeRatio)
            {
                _ratioAngle = ComputeRatioAngleFromRatio();
            }
            ratioTool.localRotation = Quaternion.Euler(0f, 0f, _ratioAngle);
            // A uv origin of 1 with a width or height of -1 flips the preview on that axis to
            // match projector mirroring.
            decal.uvRect = new Rect(_projector.mirrorX ? 1 : 0, _projector.mirrorY ? 1 : 0, _projector.mirrorX ? -1 : 1, _projector.mirrorY ? -1 : 1);
            decal.color = DecalManager.Instance.projectorDecal.color;
            decal.texture = DecalManager.Instance.library.GetRender(DecalManager.Instance.projectorDecal);
            decal.transform.localEulerAngles = new Vector3(0, 0, -_projector.stepRotation);

            if (decal.texture)
            {
                // Preview aspect is the texture aspect stretched by the projector's axis ratio;
                // for example, a 256x128 texture with scaleX 0.1 and scaleY 0.2 gives 2 × 0.5 = 1.
                _aspectRatioFitter.aspectRatio = ((float)decal.texture.width / (float)decal.texture.height) * _projector.scaleX / _projector.scaleY;
            }
        }

        private void OnDestroy()
        {
            if (DecalEditorController.Exists)
            {
                DecalEditorController.Instance.mode.OnValueChanged -= OnModeChanged;
                DecalEditorController.Instance.filterMode.OnValueChanged -= OnFilterModeChanged;
            }
            DecalManager.Instance.OnLibraryItemChanged -= OnLibraryItemChanged;
        }

        /// <summary>
        /// Mode 4 leaves visibility as it is; in any other mode the hideInPaintMode objects are
        /// hidden for modes 0 and 5 and shown otherwise.
        /// </summary>
        void OnModeChanged(int mode)
        {
            if(mode == 4)
            {
                return;
            }
            foreach(GameObject gameObject in hideInPaintMode)
            {
                gameObject.SetActive(mode != 0 && mode != 5);
            }
        }

        /// <summary>
        /// Clears the ratio, the tool angle and the slider baseline together with the projector, so
        /// a new decal starts at defaultScale, square, unmirrored and unrotated.
        /// </summary>
        void OnLibraryItemChanged()
        {
            _ratioAngle = 0;
            _scaleRatio = 1;
            _releasedScaleX = -1;
            if(_projector == null)
            {
                _projector = FindObjectOfType<DecalProjector>();
            }
            if (_projector)
            {
                _projector.scaleX = defaultScale;
                _projector.scaleY = defaultScale;
                _projector.mirrorX = false;
                _projector.mirrorY = false;
                _projector.stepRotation = 0;
            }
        }

        /// <summary>
        /// Cycles 0 → 1 → 2 → 0. The horizontal scale icon shows in modes 0 and 1, and the vertical
        /// one in modes 0 and 2.
        /// </summary>
        public void ChangeScaleAxis()
        {
            scaleMode = (scaleMode + 1) % 3;
            horizontalScale.enabled = scaleMode <= 1;
            verticalScale.enabled = scaleMode != 1;
        }

        public void Undo()
        {
            DecalManager.Instance.Undo();
        }

        public void Redo()
        {
            DecalManager.Instance.Redo();
        }

        public void FlipX()
        {
            _projector.mirrorX = !_projector.mirrorX;
        }

        public void FlipY()
        {
            _projector.mirrorY = !_projector.mirrorY;
        }

        /// <summary>
        /// With _release set, assigning 0.5 makes the slider handler clear the baseline instead of
        /// scaling, so the next drag starts from the projector's current scale.
        /// </summary>
        public void ReleaseScaler()
        {
            _release = true;
            h.Value = 0.5f;
        }

        /// <summary>
        /// World point under the pointer: the VR module's hit position, or the mouse ray
        /// intersected with a plane through this panel that faces along its forward axis.
        /// </summary>
        Vector3 HitPosition
        {
            get
            {
                if (_input != null)
                {
                    return _input.HitPosition;
                }
                float distance = 0f;
                Ray mouseRay = Globals.UICamera.ScreenPointToRay(Input.mousePosition);
                new Plane(-transform.forward, transform.position).Raycast(mouseRay, out distance);
                return mouseRay.GetPoint(distance);
            }
        }

        /// <summary>
        /// Call before a rotate drag. Each frame, Update adds the signed angle between this anchor
        /// and the current hit point, rounded to whole degrees, to the rotation captured here.
        /// </summary>
        public void StartRotate()
        {
            _initialRotation = _projector.stepRotation;
            _rotate = true;
            _hitRotater = decalContainer.InverseTransformPoint(HitPosition);
        }

        public void EndRotate()
        {
            _rotate = false;
        }

        /// <summary>
        /// Begins a ratio drag and remembers the longer side, so the decal keeps its size while
        /// only its proportion changes.
        /// </summary>
        public void StartRatio()
        {
            ComputeRatioAngle();
            _changeRatio = true;
            _initialScaleWhenChangingRatio = Mathf.Max(_projector.scaleX, _projector.scaleY);
            _hitRotater = decalContainer.InverseTransformPoint(HitPosition);
        }

        /// <summary>
        /// Stores the new Y/X ratio, so later slider scaling keeps the shape chosen by the drag.
        /// </summary>
        public void EndRatio()
        {
            _changeRatio = false;
            _scaleRatio = _projector.scaleY / _projector.scaleX;
        }

        /// <summary>
        /// Angle of the pointer around the ratio tool's pivot: 0 straight below, ±90 at either
        /// side, negative when x &lt; 0. Points above the pivot clamp to ±90 through Max(0, -y).
        /// Example: local (1, -1) normalizes to (0.707, -0.707), giving acos(0.707) = 45. A hit
        /// exactly on the pivot returns 0 before a zero vector is normalized.
        /// </summary>
        float ComputeRatioAngle()
        {
            Vector3 _ = ratioTool.parent.InverseTransformPoint(HitPosition);
            if(_.sqrMagnitude == 0f)
            {
                return 0f;
            }
            _ = _.normalized;
            float angle = Mathf.Acos(Mathf.Max(0f, -_.y)) * Mathf.Rad2Deg;
            if (_.x < 0)
            {
                angle *= -1;
            }
            return angle;
        }


        /// <summary>
        /// Maps an angle to an X/Y ratio. Positive angles give 1 + 99·curve and negative angles
        /// give its reciprocal, so a curve reaching 1 at 1 spans 1/100 to 100. Example: a curve
        /// value of 0.5 gives 50.5 at +45 and 1/50.5 at -45.
        /// </summary>
        float ComputeRatio(float ratioAngle)
        {
            float angleRatio = ratioCurve.Evaluate(Mathf.Abs(ratioAngle) / 90f) * Mathf.Sign(ratioAngle);
            if (angleRatio >= 0)
            {
                return 1f + 99f * angleRatio;
            }
            else
            {
                return 1f / (1f - 99f * angleRatio);
            }
        }

        /// <summary>
        /// Inverts ComputeRatio by bisection on the half-range for the ratio's side of 1, which
        /// relies on ComputeRatio rising with the angle. From a 90-degree span, nine halvings bring
        /// the span to about 0.18, under the 0.3 limit; the loop also stops after 100 steps. The
        /// result is cached against the ratio.
        /// </summary>
        float ComputeRatioAngleFromRatio()
        {
            float ratio = _projector.scaleX / _projector.scaleY;
            if (ratio == 1)
            {
                return 0;
            }
            if (ratio == _lastRatio)
            {
                return _lastRatioAngle;
            }
            float min = ratio > 1 ? 0 : -90;
            float max = ratio > 1 ? 90 : 0;
            float result = 0;
            for (int i = 100; (Mathf.Abs(max - min) > 0.3f) && (i > 0); i--)
            {
                result = (max + min) / 2f;
                if (ComputeRatio(result) < ratio)
                {
                    min = result;
                    continue;
                }
                max = result;
            }
            
            _lastRatioAngle = result;
            _lastRatio = ratio;
            return result;
        }

        float _lastRatioAngle;

        /// <summary>
        /// Applies the active drags each frame, using the anchors stored by StartRotate and
        /// StartRatio.
        /// </summary>
        void Update()
        {
            if(_rotate)
            {
                int _ = Mathf.RoundToInt(Vector3.SignedAngle(decalContainer.InverseTransformPoint(HitPosition), _hitRotater, Vector3.forward));
                _projector.stepRotation = _initialRotation + _;
            }
            if (_changeRatio)
            {
                _ratioAngle = ComputeRatioAngle();
                float ratio = ComputeRatio(_ratioAngle);
                // The longer side stays at the starting size. Example: a start of 0.2 with ratio 4
                // gives scaleX 0.2 and scaleY 0.05; ratio 0.5 gives 0.1 and 0.2.
                if (ratio >= 1f)
                {
                    _projector.scaleX = _initialScaleWhenChangingRatio;
                    _projector.scaleY = _initialScaleWhenChangingRatio / ratio;
                }
                else
                {
                    _projector.scaleX = _initialScaleWhenChangingRatio * ratio;
                    _projector.scaleY = _initialScaleWhenChangingRatio;
                }
            }
        }
    }
}
