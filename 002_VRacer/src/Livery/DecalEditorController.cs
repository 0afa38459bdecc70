/*
 * Drives the decal editor as a singleton that holds the tab mode and the part filter mode. Every
 * frame it updates the undo and redo buttons, matches the canvas height to a driver rect and
 * passes both modes to DecalManager.PrepareDecalReceivers. DoAction applies the current edit mode
 * to the receiver under the pointer: it either adds a decal or toggles that mesh in the custom
 * filter. Text and color editing each open a contextual tool over an active click filter, and
 * RemoveContextualTool closes the tool and restores the filter's alpha. TabController maps an int
 * property onto matching tab buttons and panels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Meltetor;
using Meltetor.UI;
using Meltetor.VR;
using TMPro;
using UnityEngine.SceneManagement;

namespace Livery
{
    public class DecalEditorController : JMonoSingleton<DecalEditorController>
    {
        public enum DecalEditMode
        {
            Add,
            Filter,
            None = Add, FilteringUnits = Filter // names used by the settings panel's filter toggle
        }

        /// <summary>
        /// Update tells DecalRendering to render the edited layer only in Add mode.
        /// </summary>
        public DecalEditMode editMode = DecalEditMode.Add;
        
        public TabController mainTabs;
        public static class MenusMode { public const int Library = 1; } // values of mode: the tabs of mainTabs
        public static class DecalMode { public const int CLEANER = 5; }
        /// <summary>
        /// Selected tab index; -1 shows no panel.
        /// </summary>
        public PropertyController<int> mode = new PropertyController<int>(-1);
        /// <summary>
        /// Passed to PrepareDecalReceivers every frame. InitEdit sets it to 0, and the paint panel
        /// swaps in 1 while it is enabled.
        /// </summary>
        public PropertyController<int> filterMode = new PropertyController<int>(-1);

        public VideoList trainingVideos;
        public GameObject video;
        GameObject _video;
        public DecalLibraryController decalLibrary;
        public DecalEditorPartFilterController decalFilterPanel;
        public DecalEditorLayerController layerPanel;
        public DecalEditorUserColorsController usedColors;
        public UIEvents undo, redo;
        public DecalReceiver hitReceiver;
        public VRKeyboardController keyboard;
        public ColorEditorController colorEditor;
        VRKeyboardController _keyboard;
        ColorEditorController _colorEditor;

        Vector2 _scaleAxis = Vector2.one;
        public Vector2 ScaleAxis
        {
            get { return _scaleAxis; }
            set { _scaleAxis = value; }
        }

        bool _worldScale = true;
        public bool WorldScale
        {
            get { return _worldScale; }
            set { _worldScale = value; }
        }

        DecalGarageRotate _rotater;
        public GameObject clickFilter;
        public RectTransform canvasSizeDriver;
        RectTransform _canvas;

        public GameObject liveryEditorTitle, logoEditorTitle;

        /// <summary>
        /// _clickFilterOpacity keeps the click filter's own alpha once captured, so it can be
        /// restored after EditTextField hides the filter.
        /// </summary>
        float _startTime, _clickFilterOpacity;
        void Start()
        {
            _startTime = Time.time;

            mainTabs.Awake();
            InitEdit();
            mainTabs.Init(mode, 0);
        }

        void OnEnable()
        {
            if (_rotater == null)
            {
                _rotater = GameObject.FindObjectOfType<DecalGarageRotate>();
            }
            if (_rotater)
            {
                _rotater.enableScale = true;
            }
            // This runs only after Start has bound the tabs. On re-enable the mode passes through
            // -1, so moving to 1 (the Library tab) is a change even if 1 was already selected.
            if (mode.Value != -1)
            {
                mode.Value = -1;
                mode.Value = 1;
            }
        }

        protected override void OnDisable()
        {
            if (_rotater)
            {
                _rotater.enableScale = false;
                _rotater.ReturnToDefault();
            }
            base.OnDisable();
        }

        void OnDestroy()
        {
            Destroy(_video);

            // Session seconds are rounded, so 12.4 s adds 12 and 12.6 s adds 13.
            Globals.Profile.lastSessionAchievements.timeInLivery += Mathf.RoundToInt(Time.time - _startTime);
        }

        void Update()
        {
            undo.SetInteractable(JMonoSingleton<DecalManager>.Instance.CanUndo);
            redo.SetInteractable(JMonoSingleton<DecalManager>.Instance.CanRedo);

            JMonoSingleton<DecalRendering>.Instance.renderEditedLayer = editMode == DecalEditMode.Add;

            // In the Unity editor, releasing the A key runs DoAction.
            if (Application.isEditor && Input.GetKeyUp(KeyCode.A))
            {
                DoAction();
            }

            // The parent canvas is looked up once and cached. After that, its height follows
            // canvasSizeDriver every frame.
            if (_canvas == null)
            {
                _canvas = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            }
            if (canvasSizeDriver && _canvas)
            {
                _canvas.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvasSizeDriver.rect.height);
            }

            JMonoSingleton<DecalManager>.Instance.PrepareDecalReceivers(mode.Value, filterMode.Value, hitReceiver);

            // Exactly one title shows: the logo title for Logos compositions and the livery title
            // otherwise.
            liveryEditorTitle.SetActive(JMonoSingleton<DecalManager>.Instance.composition.type != VRacer.GameLogic.CompositionType.Logos);
            logoEditorTitle.SetActive(JMonoSingleton<DecalManager>.Instance.composition.type == VRacer.GameLogic.CompositionType.Logos);
        }

        public void ShowVideo()
        {
            // Only one video is spawned, 0.5 units ahead of the camera; later calls do nothing
            // while it exists.
            if (_video == null)
            {
                _video = Instantiate(video);
                _video.transform.position = Globals.Camera.transform.TransformPoint(0.5f * Vector3.forward);
                _video.GetComponentInChildren<VideoController>().Init(trainingVideos.clips); 
            }
        }

        public void Undo()
        {
            JMonoSingleton<DecalManager>.Instance.Undo();
        }

        public void Redo()
        {
            JMonoSingleton<DecalManager>.Instance.Redo();
        }

        public void ClearDecals()
        {
            JMonoSingleton<DecalManager>.Instance.ClearDecals();
        }

        public void DoAction()
        {
            // Add closes any open keyboard or color editor before adding. Filter needs a receiver
            // under the pointer and otherwise does nothing.
            switch (editMode)
            {
                case DecalEditMode.Add:
                {
                    RemoveContextualTool();
                    JMonoSingleton<DecalManager>.Instance.AddDecal();
                    break;
                }
                case DecalEditMode.Filter:
                {
                    if (hitReceiver)
                    {
                        // The hit mesh index is toggled in currentCustomFilter and the result is
                        // stored back. The receivers are then rebuilt at once with filter mode 2
                        // instead of filterMode.Value.
                        JMonoSingleton<DecalManager>.Instance.currentCustomFilter = JMonoSingleton<DecalManager>.Instance.ToggleFilter(hitReceiver.meshIndex, JMonoSingleton<DecalManager>.Instance.currentCustomFilter);
                        JMonoSingleton<DecalManager>.Instance.PrepareDecalReceivers(mode.Value, 2, hitReceiver, true);
                    }
                    break;
                }
            }
        }

        public void EditTextField(PropertyController text, bool changeLive = false, int maxCharCount = 10)
        {
            // The filter stays active but is made invisible. Its original alpha is captured first,
            // and only while no value is saved, so RemoveContextualTool can restore it.
            clickFilter.SetActive(true);

            var c = clickFilter.GetComponent<Image>().color;
            if (_clickFilterOpacity == 0)
            {
                _clickFilterOpacity = c.a;
            }
            c.a = 0;
            clickFilter.GetComponent<Image>().color = c;

            // Tracked in _keyboard so RemoveContextualTool destroys it; both keyboard callbacks
            // close the tool.
            _keyboard = Instantiate(keyboard, transform);
            _keyboard.maxLength = maxCharCount;
            _keyboard.Init(text, "", changeLive, RemoveContextualTool, RemoveContextualTool, showDisplay:true);
            _keyboard.transform.localScale = new Vector3(2, 1.2f, 1);
        }

        public VRKeyboardController GetKeyboard(Transform parent, PropertyController text, bool changeLive = true, int maxCharCount = 10, bool showDisplay = false)
        {
            // Unlike EditTextField, this keyboard is untracked, has no close callbacks and is not
            // destroyed on validate, so its lifetime belongs to the caller.
            var tmp = Instantiate(keyboard, parent);
            tmp.maxLength = maxCharCount;
            tmp.destroyOnValidate = false;
            tmp.transform.localScale = new Vector3(2, 1.2f, 1);
            tmp.Init(text, "", changeLive, null, null, showDisplay:showDisplay);
            return tmp;
        }

        public ColorEditorController EditColor(PropertyController<Color> color, bool undo = true)
        {
            clickFilter.SetActive(true);
            if (_clickFilterOpacity == 0)
            {
                _clickFilterOpacity = clickFilter.GetComponent<Image>().color.a;
            }

            // With undo on, the state is recorded before any color change, and the editor's second
            // callback calls Undo to pair with it. The paint panel's part color passes false, so
            // neither happens; the click filter keeps its visible alpha either way.
            if (undo)
            {
                JMonoSingleton<DecalManager>.Instance.RecordUndo(true);
            }

            _colorEditor = Instantiate(colorEditor, transform);
            _colorEditor.Init(color, usedColors.UsedColors, 
                RemoveContextualTool,
                () =>
                {
                    if (undo)
                    {
                        JMonoSingleton<DecalManager>.Instance.Undo();
                    }
                    RemoveContextualTool();
                });
            return _colorEditor;
        }

        /// <summary>
        /// Closes whichever tool is open and hides the click filter, restoring its captured alpha.
        /// If the captured alpha was 0, nothing is restored and the alpha is captured again next
        /// time.
        /// </summary>
        private void RemoveContextualTool()
        {
            if (_keyboard != null)
            {
                Destroy(_keyboard.gameObject);
            }
            if (_colorEditor != null)
            {
                Destroy(_colorEditor.gameObject);
            }
            clickFilter.SetActive(false);
            if (_clickFilterOpacity > 0)
            {
                var c = clickFilter.GetComponent<Image>().color;
                c.a = _clickFilterOpacity;
                clickFilter.GetComponent<Image>().color = c;
            }
            _keyboard = null;
        }

        /// <summary>
        /// filterMode passes through -1 and the custom filter is cleared before 0 is set, so the
        /// assignment of 0 is always a change.
        /// </summary>
        void InitEdit()
        {
            filterMode.Value = -1;

            JMonoSingleton<DecalManager>.Instance.currentCustomFilter = 0;

            filterMode.Value = 0;	//all parts
        }
    }

    [Serializable]
    public class TabController
    {
        public GameObject[] tabs, panels;

        /// <summary>
        /// Turning every panel on and then off lets each panel run its first activation (Awake,
        /// OnEnable, OnDisable) before any tab is chosen.
        /// </summary>
        public void Awake()
        {
            foreach (var p in panels)
            {
                p.SetActive(true);
            }
            foreach (var p in panels)
            {
                p.SetActive(false);
            }
        }

        /// <summary>
        /// tabs needs at least as many entries as panels; tab i is bound to mode value i.
        /// </summary>
        public void Init(PropertyController<int> mode, int startValue = 1)
        {
            // Reset to -1 so that the final assignment of startValue is a change.
            mode.Value = -1;

            for (int i = 0; i < panels.Length; i++)
            {
                RadioBinder.Bind(tabs[i], mode, i);
            }

            // All panels go off before the chosen one goes on, so the outgoing panel's OnDisable
            // runs before the incoming panel's OnEnable. Panels that save state on enable and
            // restore it on disable depend on this order. A value outside the panel range, such as
            // -1, leaves every panel hidden.
            mode.OnValueChanged += (x) =>
            {
                for(int i = 0; i < panels.Length; i++)
                {
                    panels[i].SetActive(false);
                }
                for (int i = 0; i < panels.Length; i++)
                {
                    panels[i].SetActive(i == x);
                }
            };
            mode.Value = startValue;
        }
    }
}
