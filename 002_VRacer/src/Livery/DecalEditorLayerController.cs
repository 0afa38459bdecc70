/*
 * Rebuilds the layer list and the selected layer's decal list from DecalManager. Change events
 * only set dirty flags, and LateUpdate rebuilds each list at most once per frame however many
 * events arrived. Both lists are shown in reverse, with the topmost layer or decal first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Livery
{
    public class DecalEditorLayerController : MonoBehaviour
    {
        public Transform layerContainer, decalContainer;
        public DecalLayerController layerControllerTemplate;
        public DecalController decalControllerTemplate;
        public Button usedColorButtonTemplate;

        bool _layerListDirty = true;
        bool _decalListDirty = true;

        /// <summary>
        /// Handlers are removed in OnDestroy, not OnDisable. Changes made while the panel is
        /// disabled still mark the lists dirty, and the lists are rebuilt on the first LateUpdate
        /// after re-enabling.
        /// </summary>
        void OnEnable()
        {
            JMonoSingleton<DecalManager>.Instance.OnLayerListChanged += SetLayerListDirty;
            JMonoSingleton<DecalManager>.Instance.OnSelectedLayerChanged += SetDecalListDirty;
        }

        void OnDisable()
        {
            // Leaving this panel drops a selection of the layer named Paint.
            if (JMonoSingleton<DecalManager>.Instance.SelectedLayer != null && JMonoSingleton<DecalManager>.Instance.SelectedLayer.name == "Paint")
            {
                JMonoSingleton<DecalManager>.Instance.SelectedLayer = null;
            }
        }

        void OnDestroy()
        {
            JMonoSingleton<DecalManager>.Instance.OnLayerListChanged -= SetLayerListDirty;
            JMonoSingleton<DecalManager>.Instance.OnSelectedLayerChanged -= SetDecalListDirty;
        }

        void SetLayerListDirty()
        {
            _layerListDirty = true;
        }

        void SetDecalListDirty()
        {
            _decalListDirty = true;
        }

        void LateUpdate()
        {
            if (_layerListDirty)
            {
                RefreshLayerList();
            }
            if (_decalListDirty)
            {
                RefreshDecalList();
            }
        }

        public void CreateLayer()
        {
            JMonoSingleton<DecalManager>.Instance.CreateLayer();
        }

        public void RefreshLayerList()
        {
            // The first child of layerContainer is kept; only the generated rows after it are
            // removed.
            ClearHierarchy(layerContainer, true);
            // Example: layers A, B, C become rows C, B, A.
            for (int i = JMonoSingleton<DecalManager>.Instance.composition.layers.Count - 1; i >= 0; --i)
            {
                var ctrl = Instantiate(layerControllerTemplate, layerContainer);
                ctrl.layer = JMonoSingleton<DecalManager>.Instance.composition.layers[i];
            } 
            _layerListDirty = false;
        }

        public void RefreshDecalList()
        {
            // Existing rows are reused: extra rows are removed from the end, missing rows are
            // added, and then each row is re-inited. Example: 5 rows and 3 decals removes 2 rows,
            // then rows 0, 1, 2 get decals 2, 1, 0. SelectedLayer must be non-null.
            while(decalContainer.childCount > JMonoSingleton<DecalManager>.Instance.SelectedLayer.decals.Count)
            {
                var o = decalContainer.GetChild(decalContainer.childCount - 1);
                // Destroy takes effect at the end of the frame. Detaching first is what lowers
                // childCount immediately and lets the loop end; the same holds in ClearHierarchy.
                o.SetParent(null);
                Destroy(o.gameObject);
            }
            while (decalContainer.childCount < JMonoSingleton<DecalManager>.Instance.SelectedLayer.decals.Count)
            {
                Instantiate(decalControllerTemplate, decalContainer);
            }
            int idx = 0;
            for(int i = JMonoSingleton<DecalManager>.Instance.SelectedLayer.decals.Count - 1; i >= 0; --i)
            {
                var ctrl = decalContainer.GetChild(idx++).GetComponent<DecalController>();
                ctrl.Init(JMonoSingleton<DecalManager>.Instance.SelectedLayer.decals[i]);
            }

            _decalListDirty = false;
        }

        private void ClearHierarchy(Transform root, bool keepFirst = false)
        {
            while (root.childCount > (keepFirst ? 1 : 0))
            {
                var o = root.GetChild(root.childCount - 1);
                o.SetParent(null);
                Destroy(o.gameObject);
            }
        }
    }
}
