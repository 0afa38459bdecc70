/*
 * Paint panel. While enabled, it switches DecalManager to the paint tool with PaintItem as the
 * decal template, selects the paint layer and forces filter mode 1. It saves the previous layer
 * and filter mode so OnDisable can restore them. paintColor drives the composition's main color.
 * partColor is kept in step with the library's decal color and copied into DecalManager.decalColor
 * every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Livery
{
    public class DecalEditorPaintController : LiveryEditorPanel
    {
        /// <summary>
        /// Fixed template item: id -2, color enabled, no data.
        /// </summary>
        public class PaintItem : IRenderDecalItem
        {
            public int Id { get { return -2; } }
            public bool UseColor { get { return true; } }
            public string Data { get { return null; } }
        }

        public DecalLibraryController decalLibCtrl;
        public PropertyController<Color> paintColor = new PropertyController<Color>(Color.red);
        public PropertyController<Color> partColor = new PropertyController<Color>(Color.red);
        public Button paintButton, partButton;
        PaintItem _paint = new PaintItem();
        int _filterMode;
        DecalEditorController _ctrl;
        DecalLayer _selectedLayer;

        void Start()
        {
            _ctrl = JMonoSingleton<DecalEditorController>.Instance;

            // Each paint color change tints the button's first child and sets the main color. The
            // assignment below seeds the color from the composition.
            paintColor.OnValueChanged += (x) =>
            {
                paintButton.transform.GetChild(0).GetComponent<Graphic>().color = x;
                JMonoSingleton<DecalManager>.Instance.SetMainColor(paintColor.Value);
            };
            paintColor.Value = JMonoSingleton<DecalManager>.Instance.composition.mainColor;

            // In a ui state whose id contains suit, the paint button is hidden and gets no
            // listener.
            if (JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("ui").CurrentStateFullId.Contains("suit"))
            {
                paintButton.gameObject.SetActive(false);
            }
            else
            {
                paintButton.onClick.AddListener(() =>
                {
                    JMonoSingleton<DecalEditorController>.Instance.EditColor(paintColor);
                });
            }

            partColor.OnValueChanged += (x) =>
            {
                partButton.transform.GetChild(0).GetComponent<Graphic>().color = x;
            };

            if (decalLibCtrl)
            {
                // Two-way sync between partColor and the library's decal color. The Equals guards
                // stop each update from echoing back and forth.
                decalLibCtrl.decalColor.OnValueChanged += (x) =>
                {
                    if (!partColor.Value.Equals(x))
                    {
                        partColor.Value = x;
                    }
                };
                partColor.OnValueChanged += (x) =>
                {
                    if (!decalLibCtrl.decalColor.Value.Equals(x))
                    {
                        decalLibCtrl.decalColor.Value = x;
                    }
                };
            }
            // Green reaches the library color through the sync above.
            partColor.Value = Color.green;

            partButton.onClick.AddListener(() =>
            {
                // undo false: part color edits record no undo step, and cancelling does not call
                // Undo.
                JMonoSingleton<DecalEditorController>.Instance.EditColor(partColor, false);
            });
		}

        protected override void OnEnable()
        {
            base.OnEnable();

            paintColor.Value = JMonoSingleton<DecalManager>.Instance.composition.mainColor;

            JMonoSingleton<DecalManager>.Instance.CurrentTool = Tool.Paint;
            _ctrl = JMonoSingleton<DecalEditorController>.Instance;
            // On first activation OnEnable runs before Start, so _ctrl is fetched here as well for
            // OnDisable to use.
            _filterMode = _ctrl.filterMode.Value;
            _ctrl.filterMode.Value = 1;
            JMonoSingleton<DecalManager>.Instance.SetDecalTemplate(_paint);
            JMonoSingleton<DecalManager>.Instance.projectorDecal.backface = false;

            _selectedLayer = JMonoSingleton<DecalManager>.Instance.SelectedLayer;
            JMonoSingleton<DecalManager>.Instance.SelectedLayer = JMonoSingleton<DecalManager>.Instance.PaintLayer;
        }

        void Update()
        {
            JMonoSingleton<DecalManager>.Instance.decalColor = partColor.Value;
            // backface is forced off every frame, not only in OnEnable.
            JMonoSingleton<DecalManager>.Instance.projectorDecal.backface = false;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            _ctrl.filterMode.Value = _filterMode;
            JMonoSingleton<DecalManager>.Instance.SelectedLayer = _selectedLayer;
        }
    }

}
