/*
 * Acts as the registered IIAPChecker service, which reports which in-app items are owned or
 * offered, starts purchases and opens the store view. Awake copies the entry asset, registers the
 * service and wires a DummyStore, which RegisterStore can later replace. Every store gets Init on
 * the copied asset. Ownership checks read the current store's Purchased list. Purchase remembers
 * the id so that NotifyPurchaseComplete, called by the view afterwards, can raise OnPurchase with
 * it.
 */
using Meltetor;
using Meltetor.StateMachines;
using Meltetor.UI;
using Meltetor.UI.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;
using VRacer.UI.View;

namespace Meltetor
{
    public class IAPChecker : JMonoBehaviour, IService, IIAPChecker
    {
        [SerializeField] private IAPEntryAsset _asset;
        [SerializeField] private IAPViewController _ui;
        /// <summary>
        /// When this is off, FullGame is true and PurchasedCount always returns 1, so every item
        /// counts as owned.
        /// </summary>
        [SerializeField] private bool _storeSupport;
        public bool StoreSupport => _storeSupport;

        private IAPViewController _opened;
        private IIAPStore _store;

        public List<IAPId> Purchased => _store.Purchased;

        public List<IAPEntry> Available
        {
            get
            {
                // hasFullGame turns true only when the loop reaches the FullGame entry, so
                // includedInFullGame entries are hidden only if they come after it in the list.
                // For example, with FullGame owned, a later included track pack is dropped, while
                // an owned multiplePurchase credits pack stays.
                bool hasFullGame = false;
                List<IAPEntry> entries = new List<IAPEntry>();
                foreach (var a in _asset.entries)
                {
                    if (a.id == IAPId.FullGame)
                    {
                        if (Purchased.Contains(a.id))
                            hasFullGame = true;
                    }

                    if (!a.includedInFullGame || !hasFullGame)
                    {
                        if (!Purchased.Contains(a.id) || a.multiplePurchase)
                            entries.Add(a);
                    }
                }

                return entries;
            }
        }

        public event Action<IAPId> OnPurchase;

        private void Awake()
        {
            // Instantiate copies the ScriptableObject, so the CostDisplay text that the store's
            // Init writes lands on this runtime copy and not on the shared asset.
            _asset = Instantiate(_asset);
            RegisterService();
            _store = new DummyStore();
            _store.Init(_asset);
        }

        public void RegisterService()
        {
            JServices.Register<IIAPChecker>(this);
        }

        private void OnDestroy()
        {
            JServices.Unregister<IIAPChecker>(this);
        }

        public void RegisterStore(IIAPStore store)
        {
            _store = store;
            _store.Init(_asset);
        }

        private IAPId _lastPurchase;

        public bool FullGame
        => !_storeSupport || PurchasedCount(IAPId.FullGame, out _) == 1;

        public bool CloseStore()
        {
            if (_opened != null)
            {
                Destroy(_opened.gameObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the entry by id, where the last match wins. Returns 1 for NONE, or for a track
        /// pack once FullGame is owned. Otherwise returns how many times id occurs in Purchased,
        /// and opens the store when that count is zero and showStoreIfNot is set.
        /// </summary>
        public int PurchasedCount(IAPId id, out IAPEntry entry, bool showStoreIfNot = false)
        {
            entry = null;
            if (!_storeSupport)
                return 1;

            foreach (var e in _asset.entries)
                if (e.id == id) entry = e;

            if (id == IAPId.NONE)
                return 1;

            if (Purchased.Contains(IAPId.FullGame) && entry.type == IAPEntry.Type.TrackPack)
                return 1;

            var count = 0;
            foreach (IAPId p in Purchased)
            {
                if (p == id) count++;
            }

            if (count == 0 && showStoreIfNot)
            {
                OpenStore();
            }
            return count;
        }

        public void OpenStore(bool singleType = false, IAPEntry.Type type = IAPEntry.Type.Other)
        {
            if (!_storeSupport) return;
            // The view goes under the main UI panel and is told whether to show credits only
            // before its Start runs.
            _opened = Instantiate(_ui, UICoreController.Instance.mainPanel.transform);
            _opened.Init(singleType);
        }

        public void Purchase(IAPId entry, Action success, Action cancelled)
        {
            _lastPurchase = entry;
            _store.Purchase(entry, success, cancelled);
        }

        public void NotifyPurchaseComplete()
        {
            OnPurchase?.Invoke(_lastPurchase);
        }

        [ContextMenu("DebugAvailable")]
        void DebugAvailable()
        {
            foreach (var a in Available)
                Debug.Log(a.id);
        }
    }
}
