/*
 * A selectable tile for one livery, set up in one of two ways: SetUp for a livery of a given
 * LiveryType, or SetUpVariation for a store variation. Both store the livery, give the buy widget
 * a store id with JustPurchased as its callback, and return whether the tile counts as owned.
 * JustPurchased marks the tile purchased, refreshes the name field and selects the tile's toggle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View {
    public class UILiveryItem : UILiveryItemBase {
        public int itemIndex;

        /// <summary>
        /// True only for custom liveries; together with _isMultiplayer it decides whether the name
        /// can be edited.
        /// </summary>
        private bool _custom;
        /// <summary>
        /// Set by JustPurchased; the setup methods return it for items that need buying.
        /// </summary>
        private bool _purchased;

        private Toggle _button;
        public Toggle VRButton {
            get {
                if (_button == null) {
                    _button = GetComponentInChildren<Toggle>();
                }
                return _button;
            }
        }
        public TMP_InputField nameInput;
        public BuyItem buy;
        public GameObject editButton;

        public int storeItemId = 1;

        private bool _isMultiplayer;
        public bool SetUpVariation(Livery.DecalComposition livery, int type, int variation, int storeId) {
            storeItemId = storeId;
            // True only in a multiplayer game that is inside a game room; it locks editing.
            _isMultiplayer = Globals.GameType == GameType.MultiPlayer && Globals.photon.IsInGameRoom;
            img.enabled = false;
            _livery = livery;

            // special case for bikes
            if (type == 0) {
                BikeAccelerationPitch bike = JMonoSingleton<Livery.DecalRendering>.Instance.DecalModels.GetInGameModel(type, variation).GetComponent<BikeAccelerationPitch>();
                GetComponentInChildren<Meltetor.UIBikeStats>().Init(bike.settings);
            }

            // Variations are never editable, so the edit button is removed here in every case.
            if (editButton != null) {
                Destroy(editButton.gameObject);
            }
            buy.Init(storeId, JustPurchased);
            return _purchased;
        }

        // Called when a livery needs to be shown previewed
        public bool SetUp(Livery.DecalComposition livery, Livery.LiveryType liveryType, int type, int variation, int storeItemId) {
            _isMultiplayer = Globals.GameType == GameType.MultiPlayer && Globals.photon.IsInGameRoom;

            _custom = liveryType == Livery.LiveryType.Custom;
            img.enabled = false;
            this.storeItemId = storeItemId;
            _livery = livery;
            

            if (nameInput) {
                // Names that are empty or only whitespace are ignored; other names are stored
                // untrimmed and reported to the livery service.
                nameInput.onEndEdit.AddListener(x => {
                    if (!string.IsNullOrEmpty(x.Trim())) {
                        _livery.name = x;
                        JLog("Name changed to " + _livery.name);
                        JServices.Get<Livery.ILiveryService>().NotifyModification(_livery);
                    }
                });
            }
            RefreshName();

            // The edit button survives only for a custom livery outside a multiplayer room.
            if (!_custom || _isMultiplayer) {
                if (editButton != null) {
                    Destroy(editButton.gameObject);
                }
            }
            // Non-custom liveries lose the buy widget and count as owned at once.
            if (liveryType != Livery.LiveryType.Custom) {
                // No edit for stock or reward liveryTypes
                Destroy(buy.gameObject);
                return true;
            } else {
                buy.Init(this.storeItemId, JustPurchased);
                return _purchased;
            }            
        }
    
        public void Preview() {
            VRButton.isOn = true;
        }

        private void JustPurchased() {            
            _purchased = true;
            RefreshName();
            VRButton.isOn = true;
        }
        private void RefreshName() {
            if (nameInput) {
                // A field that cannot be edited also hides its background Graphic, and a null
                // livery shows NEW LIVERY.
                nameInput.interactable = _custom && !_isMultiplayer;
                nameInput.text = _livery != null ? _livery.name : "NEW LIVERY";
                nameInput.GetComponent<Graphic>().enabled = nameInput.interactable;
            }
        }

        public void OnClickSelectSkin() {
            GameObject.FindObjectOfType<UIVariationSelection>().OnClickSelectSkin(false);
        }
    }
}
