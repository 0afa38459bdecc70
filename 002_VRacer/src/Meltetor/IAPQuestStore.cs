/*
 * Implements the store interface with no behaviour: Init and Purchase do nothing, and Purchased
 * always returns null.
 */
using Meltetor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
    public class IAPQuestStore : JMonoBehaviour, IIAPStore
    {
        public List<IAPId> Purchased => null;

        public void Purchase(IAPId entry, Action success, Action cancelled)
        {
        }

        public void Init(IAPEntryAsset asset)
        {
        }
    }
}
