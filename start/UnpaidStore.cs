// Stand-in for the platform's store (its in-app purchases), which can't be had here: a billing
// service. It answers every purchase unpaid (through the cancelled callback) and owns nothing,
// unless a test's own call adds to Owned. The start registers it with the game's IAPChecker.
using System;
using System.Collections.Generic;
using Meltetor;

namespace VRacerStart
{
    public class UnpaidStore : IIAPStore
    {
        /// <summary>What the player owns: nothing, unless a test adds to it.</summary>
        public readonly List<IAPId> Owned = new List<IAPId>();

        public void Init(IAPEntryAsset asset)
        {
            foreach (IAPEntry entry in asset.entries)
            {
                entry.CostDisplay = "$" + entry.cost;
            }
        }

        public List<IAPId> Purchased => Owned;

        public void Purchase(IAPId entry, Action success, Action cancelled)
        {
            cancelled?.Invoke();
        }
    }
}
