/*
 * Runs the text decal panel, which edits a serializable text item (string, font template, three
 * colors, outline and underlay flags) and shows a live render of it. Property changes re-render
 * the preview through DecalTextManager from the item's pipe-joined Data string. OnEnable makes the
 * item the active decal template, switches the tool to text and opens a keyboard bound to the
 * text. OnDisable removes the controller helpers and destroys that keyboard, so the two must stay
 * paired.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Meltetor.UI;
using Meltetor.VR;
using System.Collections.Generic;

namespace Livery
{
    public class DecalEditorTextController : LiveryEditorPanel
    {
        public TextDecalLibraryItem textInfo;
        public RawImage preview;
        public PropertyController<int> colorEditorTarget = new PropertyController<int>(0);
        public Toggle outlineToggle;
        public Toggle underlayToggle;
        public Button faceColorButton;
        public Button outlineColorButton;
        public Button underlayColorButton;
        public ComboSliderController fontController;

        VRKeyboardController _keyboard;

        /// <summary>
        /// Text decal description handed to DecalManager as the template. Id always returns -1 and
        /// UseColor false; the colors travel inside the text settings instead.
        /// </summary>
        [System.Serializable]
        public class TextDecalLibraryItem : IRenderDecalItem
        {
            public int Id
            {
                get
                {
                    return -1;
                }
            }

            public bool UseColor
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Seven fields joined by '|' in a fixed order: text, font index, face, outline and
            /// underlay colors, then the outline and underlay flags. This string is what
            /// GetRenderedText renders from, so any settings change produces a different input.
            /// </summary>
            public string Data
            {
                get
                {
                    return text?.ToString() + "|" + templateIndex?.ToString() + "|" +
                        JTypeParsing.ColorToString(faceColor.Value) + "|" + JTypeParsing.ColorToString(outlineColor.Value) + "|" + JTypeParsing.ColorToString(underlayColor.Value) + "|" + outline.Value + "|" + underlay.Value;
                }
            }

            public PropertyController text = new PropertyController("23");
            public PropertyController<int> templateIndex = new PropertyController<int>(0);
            public PropertyController<Color> faceColor = new PropertyController<Color>(Color.white);
            public PropertyController<Color> outlineColor = new PropertyController<Color>(Color.black);
            public PropertyController<Color> underlayColor = new PropertyController<Color>(Color.black);
            public PropertyController<bool> outline = new PropertyController<bool>(true);
            public PropertyController<bool> underlay = new PropertyController<bool>(true);
        }

        [ContextMenu("Select Text")]
        public void SelectText()
        {
            DecalManager.Instance.SetDecalTemplate(textInfo);
        }

        void Start()
        {
            List<string> names = new List<string>();
            foreach(TextMeshPro _ in DecalTextManager.Instance.templates)
            {
                names.Add(_.font.name);
            }
            // Font choices are the template font names, indexed 0 to templates.Length - 1 to match
            // templateIndex.
            fontController.Bind(textInfo.templateIndex, new Vector2Int(0, DecalTextManager.Instance.templates.Length - 1), names.ToArray());
            faceColorButton.onClick.AddListener(() =>
            {
                DecalEditorController.Instance.EditColor(textInfo.faceColor);
            });
            outlineColorButton.onClick.AddListener(() =>
            {
                DecalEditorController.Instance.EditColor(textInfo.outlineColor);
            });
            underlayColorButton.onClick.AddListener(() =>
            {
                DecalEditorController.Instance.EditColor(textInfo.underlayColor);
            });
            ToggleBinder.Bind(outlineToggle.gameObject, textInfo.outline);
            ToggleBinder.Bind(underlayToggle.gameObject, textInfo.underlay);
            // Color handlers tint the button's first child as a swatch and re-render the preview.
            textInfo.faceColor.OnValueChanged += _ =>
            {
                faceColorButton.transform.GetChild(0).GetComponent<Graphic>().color = _;
                RefreshPreview();
            };
            textInfo.outlineColor.OnValueChanged += _ =>
            {
                outlineColorButton.transform.GetChild(0).GetComponent<Graphic>().color = _;
                RefreshPreview();
            };
            textInfo.underlayColor.OnValueChanged += _ =>
            {
                underlayColorButton.transform.GetChild(0).GetComponent<Graphic>().color = _;
                RefreshPreview();
            };
            // Turning outline on selects color target 1, and turning it off while 1 is selected
            // falls back to 0. The underlay handler below does the same with target 2.
            textInfo.outline.OnValueChanged += _ =>
            {
                outlineColorButton.gameObject.SetActive(_);
                RefreshPreview();
                if (!_ && colorEditorTarget.Value == 1)
                {
                    colorEditorTarget.Value = 0;
                }
                if(_)
                {
                    colorEditorTarget.Value = 1;
                }
            };
            textInfo.underlay.OnValueChanged += _ =>
            {
                underlayColorButton.gameObject.SetActive(_);
                RefreshPreview();
                if (!_ && colorEditorTarget.Value == 2)
                {
                    colorEditorTarget.Value = 0;
                }
                if (_)
                {
                    colorEditorTarget.Value = 2;
                }
            };
            textInfo.templateIndex.OnValueChanged += _ =>
            {
                RefreshPreview();
            };
            textInfo.text.OnValueChanged += _ =>
            {
                RefreshPreview();
            };
            // Starting colors; underlay uses gray rather than the black default in the field.
            textInfo.faceColor.Value = Color.white;
            textInfo.outlineColor.Value = Color.black;
            textInfo.underlayColor.Value = Color.gray;
            RefreshPreview();
        }

        protected override void OnEnable()
        {
            if(VRControllerInput.Exists)
            {
                VRControllerInput.Instance.PushHelpers(VRControllerInput.HelpType.LiveryDecal);
            }
            base.OnEnable();
            DecalManager.Instance.SetDecalTemplate(textInfo);
            DecalManager.Instance.projectorDecal.backface = true;
            DecalManager.Instance.CurrentTool = Tool.Text;
            // A keyboard is created on each enable and destroyed again in OnDisable.
            _keyboard = DecalEditorController.Instance.GetKeyboard(transform, textInfo.text, true, 10, false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (VRControllerInput.Exists)
            {
                VRControllerInput.Instance.PopHelpers(VRControllerInput.HelpType.LiveryDecal);
            }
            Destroy(_keyboard.gameObject);
        }

        void RefreshPreview()
        {
            preview.texture = DecalTextManager.Instance.GetRenderedText(textInfo.Data);
            // Preview aspect follows the rendered texture; for example, 512x128 gives 4.
            preview.gameObject.GetComponent<AspectRatioFitter>().aspectRatio = ((float)preview.texture.width / (float)preview.texture.height);
        }

        public void NextFont()
        {
            textInfo.templateIndex.Value = (textInfo.templateIndex.Value + 1) % DecalTextManager.Instance.templates.Length;
        }

        /// <summary>
        /// Adding Length before % keeps the index nonnegative, because C# % keeps the sign of the
        /// dividend: with 3 fonts, index 0 goes to 2.
        /// </summary>
        public void PreviousFont()
        {
            textInfo.templateIndex.Value = (textInfo.templateIndex.Value - 1 + DecalTextManager.Instance.templates.Length) % DecalTextManager.Instance.templates.Length;
        }
    }
}
