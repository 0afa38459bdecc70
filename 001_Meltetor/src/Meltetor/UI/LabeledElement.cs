/*
 * Exposes the text of a label found on this object or its children as one string property, using a
 * TextMeshProUGUI if one exists and a legacy UI Text otherwise. Both accessors look the component
 * up on first use and cache it in one of the two fields, so later reads and writes skip the
 * search.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    public class LabeledElement : JMonoBehaviour
    {
        TextMeshProUGUI _tmText;
        Text _text;
        public string LabelText {
            get {
                // The lookup runs only while both caches are null, and the legacy Text is searched
                // for only when no TextMeshProUGUI was found.
                if (_tmText == null && _text == null) {
                    _tmText = GetComponentInChildren<TextMeshProUGUI>();
                    if (_tmText == null) {
                        _text = GetComponentInChildren<Text>();
                    }
                    if (_tmText == null && _text == null) {
                        Debug.LogError("No Text component on gameobject: " + name);
                    }
                }

                return _tmText != null ? _tmText.text : _text.text;
            }
            set {
                if (_tmText == null && _text == null) {
                    _tmText = GetComponentInChildren<TextMeshProUGUI>();
                    if (_tmText == null) {
                        _text = GetComponentInChildren<Text>();
                    }
                    if (_tmText == null && _text == null) {
                        Debug.LogError("No Text component on gameobject: " + name);
                    }
                }
                if (_tmText) _tmText.text = value;
                else if (_text) _text.text = value;
            }
        }
    }
}
