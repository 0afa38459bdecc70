/*
 * Garage variation picker that builds Bike/Suit/Helmet tabs. For the chosen type it lists one item
 * per model variation, previewed with that variation's selected livery. Selecting an item writes
 * the variation into the type's bikeSelectionProp. Items go into the base class queue for
 * throttled processing. The livery buttons pass the last selected tab to
 * GarageState.SelectLiveryType, with custom-only mode for the editor button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Meltetor;
using Livery;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;

namespace VRacer.UI.View
{
    public class UIVariationSelection : LiveryListBase
    {
        public UILiveryItem liveryButton;

        /// <summary>
        /// Survives disable, so reopening the panel returns to the same tab.
        /// </summary>
        private int _lastTabSelected = 0;
        private void OnEnable()
        {
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
            List<Toggle> toggles = new List<Toggle>();
            toggles.Add(JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab("Bike", SelectCategory));
            toggles.Add(JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab("Suit", SelectCategory));
            toggles.Add(JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab("Helmet", SelectCategory));
            // Restores the last tab only after four frames have ended; the toggle change then runs
            // SelectCategory to fill the list.
            StartCoroutine(Delayed(() => {
                toggles[_lastTabSelected].isOn = true;
            }));
        }

        IEnumerator Delayed(Action callback)
        {
            for (int i = 0; i < 4; i++)
            {
                yield return new WaitForEndOfFrame();
            }
            callback();
        }

        public void OnClickLiveryEditorButton()
        {
            OnClickSelectSkin(customSkinsOnly: true);
        }

        public void OnClickSelectSkin(bool customSkinsOnly = false)
        {
            GetComponentInParent<GarageState>().SelectLiveryType(_lastTabSelected, customSkinsOnly);
        }

        private void SelectCategory(int i)
        {
            _lastTabSelected = i;
            DecalModels models = JMonoSingleton<DecalRendering>.Instance.DecalModels;
            LocalSettings localSettings = JMonoSingleton<LocalSettingsManager>.Instance.Settings;
            PropertyController<int> prop = localSettings.bikeSelectionProp[i];
            List<DecalModels.ItemModel> list = models.GetListByType(i);
            bool forceMulti = Globals.GameType == GameType.MultiPlayer && Globals.photon.IsInGameRoom;

            JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();
            for (int j = 0; j < list.Count; j++)
            {
                var panel = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(liveryButton.transform);
                UILiveryItem button = panel.GetComponent<UILiveryItem>();
                int variation = list[j].variation;
                button.name = "type_" + i + "_variation_" + variation;
                button.title.text = list[j].name;
                var setup = button.SetUpVariation(JServices.Get<ILiveryService>().GetLivery(localSettings.GetSelectedLivery(i, variation)), _lastTabSelected, variation, LiveryLibrary.GetLiveryStoreId(LiveryType.Store, _lastTabSelected, variation));
                // In a multiplayer game room, a variation whose setup returns false is removed.
                // Unparenting first takes it out of the list at once, since Destroy only happens
                // at the end of the frame.
                if (forceMulti && !setup)
                {
                    button.transform.parent = null;
                    Destroy(button.gameObject);
                    continue;
                }
                // The listener reads the variation from itemIndex.
                button.itemIndex = variation;
                // The on-state is set before the listener is attached, so the property is not
                // written while the list is built.
                button.VRButton.isOn = prop.Value == variation;
                button.VRButton.onValueChanged.AddListener((x) =>
                {
                    if (x)
                    {
                        prop.Value = button.itemIndex;
                    }
                });
                _queue.Add(button);
            }
        }

    }
}
