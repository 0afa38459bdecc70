using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Livery
{
    /// <summary>
    /// One row in the layer list; it shows a DecalLayer and pushes select, visibility, reorder and
    /// delete to the DecalManager. The paint layer (index 0) can be selected and hidden, but it is
    /// never moved or deleted.
    /// </summary>
    public class DecalLayerController : LayerEntryController
    {
        public DragOrderHandler drag;
        public Button select;
        public Button delete;
        public Toggle visibility;
        public TextMeshProUGUI label;
        public GameObject selectedMark;
        /// <summary>
        /// Set by the list right after the row is instantiated, before Start.
        /// </summary>
        public DecalLayer layer;

        bool IsPaint => JMonoSingleton<DecalManager>.Instance.composition.GetLayerIndex(layer) == 0;

        void Start()
        {
            select.onClick.AddListener(() =>
            {
                JMonoSingleton<DecalManager>.Instance.SelectedLayer = layer;
            });

            visibility.isOn = layer.visible;
            visibility.onValueChanged.AddListener(x =>
            {
                // The guard drops callbacks caused by Update writing the model value back.
                if (layer.visible != x)
                {
                    JMonoSingleton<DecalManager>.Instance.RecordUndo(true);
                    layer.visible = x;
                    JMonoSingleton<DecalManager>.Instance.TriggerCompositionChanged();
                }
            });

            if (IsPaint)
            {
                delete.gameObject.SetActive(false);
                drag.gameObject.SetActive(false);
            }
            else
            {
                delete.onClick.AddListener(() =>
                {
                    JMonoSingleton<DecalManager>.Instance.DeleteLayer(layer);
                });
                // The list shows the last layer first, so a row moved down by x goes x places
                // towards the start of the list; it stays above the paint layer.
                drag.OnMoveInList += (x) =>
                {
                    var manager = JMonoSingleton<DecalManager>.Instance;
                    int index = manager.composition.GetLayerIndex(layer);
                    int target = Mathf.Clamp(index - x, 1, manager.composition.layers.Count - 1);
                    if (target != index)
                        manager.MoveLayer(layer, index - target);
                    else
                        manager.RefreshLayerList();
                };
            }
        }

        void Update()
        {
            // Undo and redo replace the layers, so the row follows the model every frame.
            if (visibility.isOn != layer.visible)
            {
                visibility.isOn = layer.visible;
            }
            label.text = layer.name;
            if (selectedMark)
            {
                selectedMark.SetActive(JMonoSingleton<DecalManager>.Instance.SelectedLayer == layer);
            }
        }
    }
}
