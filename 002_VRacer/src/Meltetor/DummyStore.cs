/*
 * Sets each entry's price text to a dollar amount and completes every purchase at once by adding
 * the id to the profile's purchased list and calling success.
 */
using System.Collections.Generic;
using Meltetor;
using System;

namespace Meltetor
{
    public class DummyStore : IIAPStore
    {
        public void Init(IAPEntryAsset asset)
        {
            foreach (var a in asset.entries)
            {
                // e.g. a cost of 5 becomes "$5".
                a.CostDisplay = "$" + a.cost.ToString();
            }
        }

        public List<IAPId> Purchased => Globals.Profile.iapPurchased;

        public void Purchase(IAPId entry, Action success, Action cancelled)
        {
            Purchased.Add(entry);
            success?.Invoke();
        }
    }
}
