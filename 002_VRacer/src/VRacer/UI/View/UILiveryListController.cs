/*
 * Garage livery picker for the type and variation taken from the parent GarageState. OnEnable gets
 * the livery and purchase services, subscribes to purchases, builds Bike/Suit/Helmet tabs and
 * fills the scroll list through SelectCategory. SelectCategory gathers store, premium and custom
 * liveries, sorts purchased ones first, and adds an item for each entry. It can also add a "buy
 * new livery" entry. Every item goes into the base class queue for throttled processing. Buying or
 * deleting a livery rebuilds the list, while changing tabs is handed to GarageState.
 */
using Meltetor;
using Livery;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;

namespace VRacer.UI.View
{
    public class UILiveryListController : LiveryListBase
    {
        /// <summary>
        /// index is a running position across all three livery groups, reset on each rebuild; it
        /// only feeds the item's name.
        /// </summary>
        class LiveryEntry
        {
            public DecalComposition cmp;
            public LiveryType liveryType;
            public int index;
            public int storeId;
            public bool purchased;
        }
        public bool enableOnlySelection;
        public UILiveryItem liveryButton;
        public GameObject addButton;
        public int maxLiveryCount = 8;
        [SerializeField]
        private int _selectedIndex;
        private int _indexOffset;
        private List<LiveryEntry> _liveryList = new List<LiveryEntry>();
        public TextMeshProUGUI iapCustomLiveryCountLabel;
        public GameObject iapStore;
        [Header("Debug")]
        [SerializeField]
        private int _type;
        [SerializeField]
        private int _variation;
        private IIAPChecker _iap;
        private ILiveryService _livery;
        /// <summary>
        /// Decided by ShowCustomLiveryButton and read when SelectCategory adds the buy entry.
        /// </summary>
        private bool _showBuyCustomLiveryButton;
        void Start()
        {
        }
        private void OnEnable()
        {
            _livery = JServices.Get<ILiveryService>();
            _iap = JServices.Get<IIAPChecker>();
            // Unsubscribed in OnDisable so a purchase only refreshes the label while the list is
            // shown.
            _iap.OnPurchase += RefreshLiveryCount;
            ShowCustomLiveryButton(true);

            // _type indexes the three tabs created below, so it must be 0, 1 or 2.
            _type = GetComponentInParent<GarageState>().LiveryEditorIndex;
            _variation = GetComponentInParent<GarageState>().SelectedVariation;
            JMonoSingleton<UICoreController>.Instance.mainPanel.Clear();
            List<Toggle> toggles = new List<Toggle>();
            toggles.Add(JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab("Bike", SwitchType));
            toggles.Add(JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab("Suit", SwitchType));
            toggles.Add(JMonoSingleton<UICoreController>.Instance.mainPanel.AddTab("Helmet", SwitchType));
            // If this fires SwitchType with the current type, the equality check there makes it a
            // no-op.
            toggles[_type].isOn = true;
            SelectCategory(0);
        }

        /// <summary>
        /// Tabs do not rebuild the list here. GarageState changes the type and keeps the current
        /// custom-only mode.
        /// </summary>
        private void SwitchType(int newType)
        {
            if (newType != _type)
            {
                GarageState gs = GetComponentInParent<GarageState>();
                gs.SelectLiveryType(newType, gs.CustomSkinsOnly);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_iap != null)
            {
                _iap.OnPurchase -= RefreshLiveryCount;
            }
        }

        private void ShowCustomLiveryButton(bool state)
        {
            // Example: with fewer than maxLiveryCount custom liveries outside multiplayer, the buy
            // entry is allowed; in multiplayer it is never allowed.
            _showBuyCustomLiveryButton = state && Globals.GameType != GameType.MultiPlayer;
        }


        private void SelectCategory(int categoryIndex)
        {
            JMonoSingleton<UICoreController>.Instance.mainPanel.ClearScrollList();
            _liveryList.Clear();

            _indexOffset = 0;
            int firstStoreIndex = -1;
            // Inside a multiplayer game room only purchased entries are listed. Premium and custom
            // entries are always marked purchased, so only store entries can be dropped.
            bool forceMulti = Globals.GameType == GameType.MultiPlayer && Globals.photon.IsInGameRoom;
            foreach (var liveryId in _livery.GetFilteredLiveries(_type, _variation, LiveryType.Store))
            {
                // Records the first store livery's id even if it is filtered out below; it stays
                // -1 when there are none and picks the cost function for the buy entry.
                if (firstStoreIndex == -1)
                {
                    firstStoreIndex = liveryId.id;
                }
                var o = JMonoSingleton<AchievementManager>.Instance.Store.GetItemById(liveryId.id);
                LiveryEntry e = new LiveryEntry
                {
                    storeId = liveryId.id,
                    cmp = liveryId.Decompressed,
                    liveryType = LiveryType.Store,
                    index = _indexOffset++,
                    purchased = (o.cost == 0 || Globals.Profile.HasBeenPurchased(liveryId.id))
                };
                if (!forceMulti || e.purchased == true)
                {
                    _liveryList.Add(e);
                }
            }
            foreach (var liveryId in _livery.GetFilteredLiveries(_type, _variation, LiveryType.Premium))
            {
                LiveryEntry e = new LiveryEntry
                {
                    storeId = liveryId.id,
                    cmp = liveryId.Decompressed,
                    liveryType = LiveryType.Premium,
                    index = _indexOffset++,
                    purchased = true
                };
                if (!forceMulti || e.purchased == true)
                {
                    _liveryList.Add(e);
                }
            }
            var filter = _livery.GetFilteredLiveries(_type, _variation, LiveryType.Custom);
            // Counts every custom livery for this type and variation. With the default
            // maxLiveryCount of 8, owning 8 hides the buy entry.
            int numberOfLiveries = filter.Count;
            foreach (var liveryId in filter)
            {
                LiveryEntry e = new LiveryEntry
                {
                    storeId = liveryId.id,
                    cmp = liveryId.Decompressed,
                    liveryType = LiveryType.Custom,
                    index = _indexOffset++,
                    purchased = true
                };
                if (!forceMulti || e.purchased == true)
                {
                    _liveryList.Add(e);
                }
            }
            RefreshLiveryCount(IAPId.FreeVersion);
            ShowCustomLiveryButton(numberOfLiveries < maxLiveryCount);
            // Descending by purchased, so owned entries come first. List.Sort is not stable, so
            // the store/premium/custom order within each group can change.
            _liveryList.Sort((x, y) => y.purchased.CompareTo(x.purchased));
            bool customSkinsOnly = GetComponentInParent<GarageState>().CustomSkinsOnly;
            foreach (var liveryEntry in _liveryList)
            {
                // In custom-only mode the other entries are skipped, though they have already used
                // up index values.
                if (customSkinsOnly && liveryEntry.liveryType != LiveryType.Custom)
                {
                    continue;
                }
                var panel = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(liveryButton.transform);
                UILiveryItem button = panel.GetComponent<UILiveryItem>();
                _queue.Add(button);
                button.name = "livery_" + liveryEntry.index;
                button.SetUp(liveryEntry.cmp, liveryEntry.liveryType, _type, _variation, liveryEntry.storeId);
                // The initial on-state is set before the listener is attached, so building the
                // list does not write the setting.
                button.VRButton.isOn = JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSelectedLivery(_type, _variation) == liveryEntry.storeId;
                // Runs on every toggle change. Only selection writes the setting, but in a game
                // room the current compressed livery is republished as the "skin" property either
                // way.
                button.VRButton.onValueChanged.AddListener((x) =>
                {
                    if (x)
                    {
                        JMonoSingleton<LocalSettingsManager>.Instance.Settings.SetSelectedLivery(_type, button.storeItemId);
                    }
                    if (Globals.photon.IsInGameRoom)
                    {
                        PhotonLauncher.SetCustomMeProp("skin", JServices.Get<ILiveryService>().GetPlayerCurrentLiveryCompressed());
                    }
                });
            }
            // The buy entry only appears in custom-only mode and when ShowCustomLiveryButton
            // allowed it.
            if (customSkinsOnly && _showBuyCustomLiveryButton)
            {
                var panel = JMonoSingleton<UICoreController>.Instance.mainPanel.AddScrollListItem(addButton.transform);
                var buyItem = panel.GetComponentInChildren<BuyItem>();
                buyItem.InitBuyLivery(numberOfLiveries, JMonoSingleton<AchievementManager>.Instance.Store.GetLiveryCostFunction(firstStoreIndex), OnBuyLivery);
                var item = panel.GetComponent<Meltetor.UINewLivery>();
                item.Init(_type, _variation);
                _queue.Add(item);
            }
            JMonoSingleton<UICoreController>.Instance.mainPanel.FocusScrollListOnSelected();
        }

        private void OnBuyLivery()
        {
            // The remaining count is only decremented while above zero, but a new livery is added
            // and selected in both cases before the list is rebuilt.
            if (Globals.Profile.remainingCustomSkins > 0)
            {
                Globals.Profile.remainingCustomSkins--;
                Globals.Profile.Save();
            }
            JMonoSingleton<AnalyticsManager>.Instance.Log("customLivery");
            int newSkin = JServices.Get<ILiveryService>().AddNewLivery(_type, _variation);
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.SetSelectedLivery(_type, newSkin);
            SelectCategory(1);
        }

        public void DeleteLivery()
        {
            // Opens a yes/no popup and passes DoDeleteLivery to it as its callback.
            JMonoSingleton<LobbyManager>.Instance.DisplayPopup(new Meltetor.UI.Interface.PopupContext("deleteLiveryTitle", "deleteLivery", Meltetor.UI.Interface.PopupContext.Mode.YesNo, true, null, DoDeleteLivery));
        }
        private void RefreshLiveryCount(IAPId id)
        {
            int val = Globals.Profile.remainingCustomSkins;
            // The localized text holds a "*" placeholder that is replaced with the remaining
            // count. Example: 2 remaining puts "2" where the "*" was.
            string s = JMonoSingleton<Meltetor.UI.LocalizationManager>.Instance.Get("liveryeditor.iapCustomSkinCount").Replace("*", val.ToString());
            iapCustomLiveryCountLabel.text = s;
            // The IAP store shows only when the game is not the full version and no custom skins
            // are left. The count label is hidden entirely for the full game.
            iapStore.SetActive(_iap.FullGame == false && val == 0);
            iapCustomLiveryCountLabel.gameObject.SetActive(_iap.FullGame == false);
        }
        /// <summary>
        /// Deletes the selected custom livery; the type's first store livery is selected instead.
        /// </summary>
        private void DoDeleteLivery()
        {
            // Uses the livery currently selected for this type as the one to delete.
            JServices.Get<ILiveryService>().DeleteLivery(JMonoSingleton<LocalSettingsManager>.Instance.Settings.GetSelectedLivery(_type));
            var store = _livery.GetFilteredLiveries(_type, _variation, LiveryType.Store);
            // Falls back to -1 when this type and variation has no store livery.
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.SetSelectedLivery(_type, store.Count > 0 ? store[0].id : -1);
            SelectCategory(1);
        }
        public void DuplicateLivery()
        {
            Debug.LogError("TBC");
        }
    }
}
