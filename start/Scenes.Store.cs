using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacerStart
{
    /// <summary>
    /// The in-app store (IAPChecker's view, a prefab it opens over the menu panel): the full game
    /// first, then the other offers (Settings/IAPEntries.json), each with its buy button, and a
    /// close button. Purchases go to the platform's store, whose stand-in (UnpaidStore) answers
    /// unpaid.
    /// </summary>
    public static partial class Scenes
    {
        private static IAPViewController StoreTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Store", null);
                Add<Canvas>(go);
                Add<GraphicRaycaster>(go);
                Transform primary = NewUI("Primary", go.transform).transform;
                Transform options = NewUI("Options", go.transform).transform;
                IAPViewController view = Add<IAPViewController>(go, v =>
                {
                    Set(v, "_primaryRoot", primary);
                    Set(v, "_primaryContainer", primary);
                    Set(v, "_optionsRoot", options);
                    Set(v, "_optionsContainer", options);
                    Set(v, "_template", StoreEntryTemplate());
                    Set(v, "_options", new Texture2D(8, 8));
                    Set(v, "_purchaseCounter", Add<TextMeshProUGUI>(NewUI("Counter", go.transform)));
                });
                MenuButton(go.transform, "Close", view, "Close");
                return go;
            }).GetComponent<IAPViewController>();
        }

        /// <summary>An offer of the store (a prefab): its name, description, price and picture, and its buy button.</summary>
        private static UI_IAPEntry StoreEntryTemplate()
        {
            return EngineHost.Asset(() =>
            {
                GameObject go = NewUI("Offer", null);
                UI_IAPEntry entry = Add<UI_IAPEntry>(go, e =>
                {
                    Set(e, "label", Add<TextMeshProUGUI>(NewUI("Name", go.transform)));
                    Set(e, "desc", Add<TextMeshProUGUI>(NewUI("Desc", go.transform)));
                    Set(e, "cost", Add<TextMeshProUGUI>(NewUI("Price", go.transform)));
                    Set(e, "img", Add<RawImage>(NewUI("Picture", go.transform)));
                });
                MenuButton(go.transform, "Buy", entry, "Buy");
                return go;
            }).GetComponent<UI_IAPEntry>();
        }
    }
}
