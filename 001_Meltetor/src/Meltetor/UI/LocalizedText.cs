/*
 * Replaces a label's text with a localized string looked up through UIMainController. Process
 * builds the lookup key from the key field, or from the label's current text when that field is
 * empty. It prefixes the key with "space." when a space is set on the field or found on the
 * nearest LocalizedSpace. Start runs Process once, unless Process or ForceText has already run.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class LocalizedText : LabeledElement
    {
        public string key;
        public string space;
        public bool log;
        bool _processed = false;
        public bool Processed => _processed;

        void Start()
        {
            if (!_processed) Process();
        }

        [ContextMenu("Process")]
        public void Process()
        {
            if (string.IsNullOrEmpty(key))
            {
                // Once filled from the label, key keeps the original text, so a later Process
                // looks up that text and not the localized result.
                key = LabelText.Trim();
            }

            if (string.IsNullOrEmpty(space))
            {
                var spaceComp = GetComponentInParent<LocalizedSpace>();
                if (spaceComp)
                {
                    space = spaceComp.space;
                }
            }
            // With space "menu" and key "play" the lookup key is "menu.play"; with no space it is
            // just "play".
            LabelText = Interface.UIMainController.Instance.Localize(string.IsNullOrEmpty(space) ? key : space + "." + key, gameObject);
            if (log) JLog("Processing LocalizedText: " + space + "." + key + " --> " + LabelText);
            _processed = true;
        }

        public void ForceText(string text)
        {
            LabelText = text;
            _processed = true;
        }

        public static void SetTextKey(GameObject t, string key, string space = null)
        {
            if (t == null)
            {
                Debug.LogError("text is null!!");
                return;
            }

            var localized = t.GetComponent<LocalizedText>();
            if (localized != null)
            {
                localized.key = key;
                localized.Process();
                return;
            }

            var text = t.GetComponent<Text>();
            if (text)
            {
                text.text = key;
            }

            var tmPro = t.GetComponent<TextMeshProUGUI>();
            if (tmPro)
            {
                tmPro.text = key;
            }
        }
    }
}
