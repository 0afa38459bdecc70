/*
 * Binds one decal row in the layer panel to a DecalData. Drag reordering, delete, the color button
 * and the mirror, backface and visibility toggles all edit the decal through the DecalManager
 * singleton, and each toggle change records undo first and triggers a composition change after.
 * Init must run before Start, because Start reads decal to seed the toggles.
 * DecalEditorLayerController calls Init right after instantiating the row, and again when it
 * reuses the row for another decal.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Meltetor.UI;
using VRacer.UI;
using TMPro;

namespace Livery
{
    public class DecalController : LayerEntryController
    {
        public DragOrderHandler drag;
        public Button delete;
        public Button colorButton;
        public Toggle visibility;
        public Toggle mirror;
        public Toggle backface;
        public RawImage image;
        public DecalData decal;

        /// <summary>
        /// The listeners read the decal field when they fire, so they follow whatever decal a later
        /// Init assigns.
        /// </summary>
        void Start() 
        {
            drag.OnMoveInList += (x) =>
            {
                JMonoSingleton<DecalManager>.Instance.MoveDecal(decal, x);
            };

            delete.onClick.AddListener(Delete);

            mirror.isOn = decal.mirror;
            // Update also sets isOn, which fires this listener. The inequality guard makes that
            // call do nothing, so resyncing never records an extra undo step.
            mirror.onValueChanged.AddListener(x =>
            {
                if (decal.mirror != x)
                {
                    JMonoSingleton<DecalManager>.Instance.RecordUndo(true);
                    decal.mirror = x;
                    JMonoSingleton<DecalManager>.Instance.TriggerCompositionChanged();
                }
            });

            // The toggle shows the inverse of decal.backface. Example: backface false gives isOn
            // true; switching the toggle off passes x false, which equals backface, so backface
            // becomes true.
            backface.isOn = !decal.backface;
            backface.onValueChanged.AddListener(x =>
            {
                if (decal.backface == x)
                {
                    JMonoSingleton<DecalManager>.Instance.RecordUndo(true);
                    decal.backface = !x;
                    JMonoSingleton<DecalManager>.Instance.TriggerCompositionChanged();
                }
            });

            visibility.isOn = decal.visible;
            visibility.onValueChanged.AddListener(x =>
            {
                if (decal.visible != x)
                {
                    JMonoSingleton<DecalManager>.Instance.RecordUndo(true);
                    decal.visible = x;
                    JMonoSingleton<DecalManager>.Instance.TriggerCompositionChanged();
                }
            });

            // Each click wraps the color in a fresh property and EditColor records undo before the
            // editor opens. When the editor is destroyed, the used-colors list is refreshed.
            colorButton.onClick.AddListener(() =>
            {
                var ptv = new PropertyController<Color>();
                ptv.Value = decal.color;
                ptv.OnValueChanged += (x) =>
                {
                    decal.color = x;
                    JMonoSingleton<DecalManager>.Instance.TriggerCompositionChanged();
                };

                JMonoSingleton<DecalEditorController>.Instance.EditColor(ptv).OnWillDestroy += () =>
                {
                    JMonoSingleton<DecalEditorController>.Instance.usedColors.ForceRefresh();
                };
            });
        }

        public void Init(DecalData d)
        {
            decal = d;
            image.texture = JMonoSingleton<DecalManager>.Instance.library.GetRender(decal);
        }

        void Delete()
        {
            JMonoSingleton<DecalManager>.Instance.DeleteDecal(decal);
        }

        void MoveUp()
        {
            JMonoSingleton<DecalManager>.Instance.MoveDecalUp(decal);
        }

        void MoveDown()
        {
            JMonoSingleton<DecalManager>.Instance.MoveDecalDown(decal);
        }

        void Update() 
        {
            // External changes such as undo or redo are pulled into the toggles every frame; the
            // backface toggle is resynced with its inversion.
            if (visibility.isOn != decal.visible)
            {
                visibility.isOn = decal.visible;
            }
            if (backface.isOn == decal.backface)
            {
                backface.isOn = !decal.backface;
            }
            if (mirror.isOn != decal.mirror)
            {
                mirror.isOn = decal.mirror;
            }
            image.color = decal.color;
        }
    }
}
