/*
 * Holds the editable list of purchasable entries as a ScriptableObject asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
    [CreateAssetMenu(fileName = "IAP", menuName = "VRacer/IAP")]
    public class IAPEntryAsset : ScriptableObject
    {
        public List<IAPEntry> entries;
    }
}
