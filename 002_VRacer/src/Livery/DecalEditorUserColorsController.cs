/*
 * Shows a row of swatches for the distinct colors used across the player's current livery and lets
 * the user recolor every use of one. Start loads the livery's compositions, puts DecalManager's
 * composition in place of the one of the same type, and refreshes on each composition change. The
 * UsedColors getter recomputes the set and rebuilds the swatches only when the set differs.
 * Clicking a swatch opens a color editor whose changes rewrite the matching parts and the main
 * color.
 */
using Meltetor.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Livery
{
    public class DecalEditorUserColorsController : MonoBehaviour
    {
        public int maxUsedColorCount = 10;
        public Button usedColorButtonTemplate;
        List<Button> _usedColorButtons = new List<Button>();
        List<DecalComposition> _compositions = new List<DecalComposition>();
        List<Color> _usedColors = new List<Color>();

        /// <summary>
        /// Distinct colors in first-seen order. Swatches are rebuilt when the count changes or a
        /// color is missing from the cached list; the same colors in another order keep the old
        /// list.
        /// </summary>
        public List<Color> UsedColors
        {
            get
            {
                List<Color> usedColors = new List<Color>();
                foreach (DecalComposition composition in _compositions)
                {
                    foreach (Color color in composition.UsedColors)
                    {
                        if (!usedColors.Contains(color))
                        {
                            usedColors.Add(color);
                        }
                    }
                }
                if (_usedColors.Count != usedColors.Count)
                {
                    _usedColors = usedColors;
                    RefreshUsedColors();
                }
                else
                {
                    foreach (Color color in usedColors)
                    {
                        if (!_usedColors.Contains(color))
                        {
                            _usedColors = usedColors;
                            RefreshUsedColors();
                            break;
                        }
                    }
                }
                return _usedColors;
            }
        }

        void Start()
        {
            usedColorButtonTemplate.gameObject.SetActive(false);
            // Entries of the matching type are replaced by DecalManager's composition, so colors
            // come from the composition being edited rather than the stored copy.
            _compositions = JServices.Get<ILiveryService>().GetPlayerCurrentLivery().list;
            for(int i = 0; i < _compositions.Count; i++)
            {
                if(_compositions[i].type == DecalManager.Instance.composition.type)
                {
                    _compositions[i] = DecalManager.Instance.composition;
                }
            }
            ForceRefresh();
            DecalManager.Instance.OnCompositionChanged += ForceRefresh;
        }

        void OnDestroy()
        {
            DecalManager.Instance.OnCompositionChanged -= ForceRefresh;
        }

        public void ForceRefresh()
        {
            // Reads UsedColors only for its side effect of rebuilding the swatches; the string is
            // discarded.
            UsedColors.ToString();
        }

        void RefreshUsedColors()
        {
            // Shows at most maxUsedColorCount swatches. Surplus buttons are destroyed from the
            // end, missing ones are cloned from the hidden template under the same parent, and
            // each clone's click passes that clone to ReplaceColor.
            int displayedColors = Mathf.Min(maxUsedColorCount, _usedColors.Count);
            while (_usedColorButtons.Count > displayedColors)
            {
                Button _ = _usedColorButtons[_usedColorButtons.Count - 1];
                _.transform.SetParent(null);
                Destroy(_.gameObject);
                _usedColorButtons.RemoveAt(_usedColorButtons.Count - 1);
            }
            while (_usedColorButtons.Count < displayedColors)
            {
                Button _ = Instantiate(usedColorButtonTemplate, usedColorButtonTemplate.transform.parent);
                _.gameObject.SetActive(true);
                _usedColorButtons.Add(_);
                _.onClick.AddListener(() => ReplaceColor(_));
            }
            for (int i = 0; i < displayedColors; i++)
            {
                _usedColorButtons[i].transform.GetChild(0).GetComponent<Image>().color = _usedColors[i];
            }
        }

        /// <summary>
        /// Reads the old color from the swatch, then captures the affected parts and the main-color
        /// match once, so later edits keep targeting the same parts even after their color no
        /// longer equals old. Each edit copies the new RGB but keeps each target's own alpha.
        /// </summary>
        void ReplaceColor(Button colorButton)
        {
            Color old = colorButton.transform.GetChild(0).GetComponent<Image>().color;
            List<DecalData> affected = DecalManager.Instance.composition.PartsUsingColor(old);
            bool affectMainColor = DecalManager.Instance.composition.mainColor == old;
            PropertyController<Color> colorToReplace = new PropertyController<Color>();
            colorToReplace.Value = old;
            ColorEditorController controller = DecalEditorController.Instance.EditColor(colorToReplace, true);
            colorToReplace.OnValueChanged += _ =>
            {
                Color newColor = colorToReplace.Value;
                foreach (DecalData data in affected)
                {
                    newColor.a = data.color.a;
                    data.color = newColor;
                }
                if (affectMainColor)
                {
                    newColor.a = DecalManager.Instance.composition.mainColor.a;
                    DecalManager.Instance.composition.mainColor = newColor;
                }
                DecalManager.Instance.TriggerCompositionChanged();
            };
            // Swatches refresh when the color editor is destroyed.
            controller.OnWillDestroy += ForceRefresh;
        }
    }
}
