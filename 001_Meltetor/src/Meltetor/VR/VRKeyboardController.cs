/*
 * Builds a virtual keyboard at run time: each character of layout line i becomes a key button
 * under rows[i], and pressing a key appends its label to the typed text, up to maxLength. Init
 * must run first, because it supplies the edited PropertyController, the callbacks and the
 * starting text that Validate and Cancel write back. While the keyboard is enabled, every other
 * active GraphicRaycaster is switched off so pointer input reaches only the keyboard, and
 * OnDisable turns those back on. Number mode and language changes rebuild all keys through
 * RefreshLayout.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using Meltetor.UI;

namespace Meltetor.VR
{
    // This small keyboard handler builds its keys from the selected layout
    public class VRKeyboardController : JMonoBehaviour
    {
        /// <summary>
        /// Applies to both Validate and Cancel: when true the keyboard object is destroyed,
        /// otherwise it is only deactivated.
        /// </summary>
        public bool destroyOnValidate = true;
        public float blinkRate = 0.5f;
        public int maxLength = 3;
        public TextMeshProUGUI titleLabel;
        public KeyboardLayout[] layouts;
        public KeyboardLayout numerical;
        public Transform enterKey;

        /// <summary>
        /// Every generated key button, kept so Clear can destroy them and SwitchCaps can relabel
        /// them.
        /// </summary>
        private List<GameObject> _garbage = new List<GameObject>();
        /// <summary>
        /// Holds only the raycasters this component switched off, so OnDisable leaves other
        /// raycasters as they were.
        /// </summary>
        private List<GraphicRaycaster> _raycasterDisabled = new List<GraphicRaycaster>();


        // This is our button template, set it up on Unity
        // The related buttons need to be a children of the rows present in the
        // row field
        [Header("Buttons")]
        public Text display;
        public Button buttonTemplate;
        public List<Transform> rows;
        public Text abc123;

        [Serializable]
        public class KeyboardLayout
        {
            public Layout type;
            public List<string> lines;
        }

        public enum Layout
        {
            Numpad,
            English,
            French,
        }

        private PropertyController _text;
        private KeyboardLayout _layout;
        private bool _caps;
        private bool _num;
        /// <summary>
        /// Static, so the chosen language is shared by all keyboards and kept after one is
        /// destroyed.
        /// </summary>
        static int _currentLanguageLayoutIndex;
        private string _result;
        private string _originalText;
        private Action _onValidate;
        private Action _onTextChanged;
        private Action _onCancel;
        private DateTime _start;

        public string Result
        {
            get
            {
                return _result;
            }
        }

        private void OnEnable()
        {
            _start = DateTime.Now;
            buttonTemplate.gameObject.SetActive(false);

            // Disable all raycasters outside of this keyboard
            foreach (GraphicRaycaster raycaster in FindObjectsOfType<GraphicRaycaster>())
            {
                if (raycaster.enabled && !transform.IsChildOf(raycaster.transform))
                {
                    raycaster.enabled = false;
                    _raycasterDisabled.Add(raycaster);
                }
            }
        }

        private void OnDisable()
        {
            foreach (GraphicRaycaster raycaster in _raycasterDisabled)
            {
                if (raycaster != null)
                {
                    raycaster.enabled = true;
                }
            }
        }

        private void Update()
        {
            // Cursor blink: elapsed seconds divided by blinkRate, rounded, shows the bar on even
            // counts. With blinkRate 0.5, at 1.2 s the value 2.4 rounds to 2 and the bar shows; at
            // 1.3 s the value 2.6 rounds to 3 and it hides.
            float value = (float)(DateTime.Now.Subtract(_start).TotalSeconds / blinkRate);
            display.text = _result + ((Mathf.RoundToInt(value) % 2) == 0 ? "|" : "");
        }

        public void SwitchCaps()
        {
            _caps = !_caps;
            // Relabels the existing keys instead of rebuilding them; DrawLine also reads _caps, so
            // the case carries over to later rebuilds.
            foreach (GameObject o in _garbage)
            {
                Text t = o.GetComponentInChildren<Text>();
                t.text = _caps ? t.text.ToUpper() : t.text.ToLower();
            }
        }

        public void SwitchNum()
        {
            _num = !_num;
            RefreshLayout();
        }

        public void SwitchLanguage()
        {
            // Wraps around: with three layouts, index 2 goes back to 0.
            _currentLanguageLayoutIndex = (_currentLanguageLayoutIndex + 1) % layouts.Length;
            RefreshLayout();
        }

        public void Backspace()
        {
            if (_result != null)
            {
                // Removes the last character; Max keeps an empty string empty.
                _result = _result.Substring(0, Mathf.Max(0, _result.Length - 1));
                if (_onTextChanged != null)
                {
                    _onTextChanged();
                }
            }
        }

        public void Validate()
        {
            // Writes the typed text to the edited property, then closes the keyboard, and runs the
            // callback last.
            _text.Value = _result;

            if (destroyOnValidate)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }

            if (_onValidate != null)
            {
                _onValidate();
            }
        }

        public void Cancel()
        {
            // Restores the text present when Init ran, which also undoes any live updates.
            _text.Value = _originalText;
            if (destroyOnValidate)
            {
                Destroy(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }

            if (_onCancel != null)
            {
                _onCancel();
            }
        }

        public void AppendLetter(string letter)
        {
            if (_result == null)
            {
                _result = "";
            }
            // For example, with maxLength 3 and "abc" already typed, a further letter is dropped
            // and no change is reported.
            if (_result.Length < maxLength)
            {
                _result += letter;
                if (_onTextChanged != null)
                {
                    _onTextChanged();
                }
            }
        }

        // This function initiates the keyboard with the edited property and
        // feeds the desired layout to it
        public void Init(PropertyController text, string title, bool liveUpdateProperty = true, Action onValidate = null, Action onCancel = null, bool showDisplay = true)
        {
            titleLabel.text = LocalizationManager.Instance.Get(title);
            titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(title));

            display.gameObject.SetActive(showDisplay);
            _onValidate = onValidate;
            _onCancel = onCancel;
            _text = text;

            _result = (string)text.Value;
            // Kept so Cancel can restore it.
            _originalText = _result;

            if (_onValidate == null)
            {
                enterKey.gameObject.SetActive(false);
            }
            // With live update, every append or backspace writes the text into the property at
            // once; otherwise the property only changes on Validate or Cancel.
            if (liveUpdateProperty)
            {
                _onTextChanged = delegate ()
                {
                    _text.Value = _result;
                };
            }

            RefreshLayout();
        }

        private void RefreshLayout()
        {
            Clear();

            // Feed our layout with the correct lines
            KeyboardLayout l = _num ? numerical : layouts[_currentLanguageLayoutIndex];
            // Line i goes to rows[i], so a layout may not have more lines than there are rows.
            for (int i = 0; i < l.lines.Count; ++i)
            {
                DrawLine(l.lines[i], rows[i]);
            }

            buttonTemplate.gameObject.SetActive(false);

            // Delete button must be at the end of the row
            rows[2].transform.GetChild(1).SetAsLastSibling();
            // The label names the mode a press would switch to: "ABC" while in number mode.
            abc123.text = _num ? "ABC" : "123";

            StartCoroutine(RefreshDelayed());
        }

        /// <summary>
        /// Turns each row's HorizontalLayoutGroup on for two end-of-frame waits so the new keys get
        /// positioned, then turns it off again, leaving the keys where that layout placed them.
        /// Every row must carry a HorizontalLayoutGroup.
        /// </summary>
        private IEnumerator RefreshDelayed()
        {
            foreach (Transform row in rows)
            {
                row.GetComponent<HorizontalLayoutGroup>().enabled = true;
            }
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            foreach (Transform row in rows)
            {
                row.GetComponent<HorizontalLayoutGroup>().enabled = false;
            }
        }

        // Create a button
        private Button Create(string letter, Transform parent)
        {
            Button instance = Instantiate(buttonTemplate, parent);

            instance.transform.localScale = Vector3.one;

            // Setting its text
            instance.GetComponentInChildren<Text>(true).text = letter;

            // The label is read at click time, so a later SwitchCaps changes what this key types.
            instance.onClick.AddListener(delegate ()
            {
                AppendLetter(instance.GetComponentInChildren<Text>().text);
            });

            // Set it as active and add it to the garbage (this keyboard will
            // destroy all those buttons when it will be closed
            instance.gameObject.SetActive(true);
            _garbage.Add(instance.gameObject);

            // return the instance if you need to do edditionnal setting
            return instance;
        }

        // Parse a string to create all the keys
        private void DrawLine(string line, Transform parent)
        {
            // Each character becomes one key, cased by _caps; for example, "qwe" with caps on
            // gives keys Q, W and E.
            foreach (char c in line.ToCharArray())
            {
                Create(_caps ? c.ToString().ToUpper() : c.ToString().ToLower(), parent);
            }
        }


        private void Clear()
        {
            foreach (GameObject o in _garbage)
            {
                // Destroy only takes effect at the end of the frame, so detaching first keeps old
                // keys out of the row while the new ones are laid out.
                o.transform.SetParent(null);
                Destroy(o);
            }
            _garbage.Clear();
        }
    }
}
