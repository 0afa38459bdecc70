/*
 * Fills one store tile and passes its entry to the purchase callback when Buy is called. Init
 * shows one item's label, description, image and price. PrimaryOptions builds the large full-game
 * or options tile and hides the description.
 */
using Meltetor;
using Meltetor.UI;
using Meltetor.UI.Interface;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;

namespace Meltetor
{
    public class UI_IAPEntry : JMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private TextMeshProUGUI desc;
        [SerializeField] private TextMeshProUGUI cost;
        [SerializeField] private RawImage img;

        private IAPEntry _entry;
        private Action<IAPEntry> _buy;

        public void Init(IAPEntry entry, Action<IAPEntry> buyCallback)
        {
            _buy = buyCallback;
            _entry = entry;
            label.text = entry.Label;
            desc.text = entry.Description;
            img.texture = entry.image;
            cost.text = entry.CostDisplay;
        }

        public void PrimaryOptions(IAPEntry entry, Texture image, Action<IAPEntry> buyCallback)
        {
            _entry = entry;
            _buy = buyCallback;
            // A null entry marks the options tile, which shows the see-options text in place of a
            // price.
            label.text = LocalizationManager.Instance.Get(entry != null ? "iap.fullExperience" : "iap.options");
            cost.text = entry != null ? entry.CostDisplay : LocalizationManager.Instance.Get("iap.seeOptions");
            img.texture = image;
            desc.gameObject.SetActive(false);
        }


        public void Buy()
        {
            // Passes the stored entry, which is null for the options tile.
            _buy(_entry);
        }
    }
}
