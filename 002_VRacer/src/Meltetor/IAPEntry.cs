/*
 * Describes one purchasable item as it is edited inside the entry asset. Label and Description
 * look up localized text on every access: track packs use their track's category and a shared
 * template, and every other item builds its key from its id name.
 */
using Meltetor.UI;
using System;
using UnityEngine;
using VRacer.DataModel;

namespace Meltetor
{
    [Serializable]
    public class IAPEntry
    {
        public enum Type
        {
            TrackPack,
            Credits,
            Skins,
            Other
        }

        public IAPId id;
        public Type type;
        public bool includedInFullGame;
        public Texture2D image;
        /// <summary>
        /// Whole-unit price, which the DummyStore turns into CostDisplay.
        /// </summary>
        public int cost = 5;
        [Header("Multiple")]
        public bool multiplePurchase;
        /// <summary>
        /// After a multi-purchase, amount is added to the profile total, and in textKey's text "*"
        /// is replaced by the new value.
        /// </summary>
        public int amount;
        public string textKey;

        public string CostDisplay { get; set; }

        public string Label
        {
            get
            {
                if (type == Type.TrackPack)
                {
                    // The first track whose iap matches names the pack; with no match, the generic
                    // iap key below is used.
                    foreach (TrackDesc track in Globals.TrackDescData.tracks)
                    {
                        if (track.iap == id)
                        {
                            return LocalizationManager.Instance.Get("menutabs." + track.category);
                        }
                    }
                }
                return LocalizationManager.Instance.Get("iap." + id.ToString());
            }
        }

        public string Description
        {
            get
            {
                if (type == Type.TrackPack)
                {
                    foreach (var track in Globals.TrackDescData.tracks)
                    {
                        if (track.iap == id)
                        {
                            return LocalizationManager.Instance.Get("iap.trackDesc").Replace("*", this.Label);
                        }
                    }
                }
                // e.g. an id of Credits_1000 reads the key "iap.Credits_1000desc".
                return LocalizationManager.Instance.Get(string.Format("iap.{0}desc", id));
            }
        }

    }
}
