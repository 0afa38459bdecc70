/*
 * Sets up a labelled graduated slider for choosing among discrete values by handing the property,
 * labels and widgets to EnumBinder. Each Bind overload first applies the optional title to the
 * label template. It then binds an explicit list of values, an index range with labels, or a bool
 * property.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ComboSliderController : MonoBehaviour {
    public TextMeshProUGUI labelTemplate;
    public TextMeshProUGUI valueLabel;
    public Transform graduation;

    private Meltetor.UI.EnumBinder _binder;

    private PropertyController<int> _tmpProp;

    public void Bind(PropertyController<int> prop, List<int> values, string title = null) {
        RefreshLabelTemplate(title);
        _binder = Meltetor.UI.EnumBinder.Bind(gameObject, labelTemplate, valueLabel, graduation, prop, values.ToArray());
    }

    public void Bind(PropertyController<int> prop, Vector2Int range, string[] enums, string title = null) {
        RefreshLabelTemplate(title);
        _binder = Meltetor.UI.EnumBinder.Bind(gameObject, labelTemplate, valueLabel, graduation, prop, range, enums);
    }

    /// <summary>
    /// Labels given one by one; with none, the range's numbers are shown.
    /// </summary>
    public void Bind(PropertyController<int> prop, Vector2Int range, params string[] enums) {
        Bind(prop, range, enums.Length > 0 ? enums : null, null);
    }

    public void Bind(PropertyController<bool> prop, string[] enums = null, string title = null) {
        RefreshLabelTemplate(title);
        // A bool is shown as a two-step 0..1 slider through a private int proxy, labelled OFF and
        // ON unless labels are given.
        enums ??= new[] {"OFF", "ON"};
        _tmpProp = new PropertyController<int>(prop.Value ? 1 : 0);
        // Only the proxy-to-bool direction is wired here, so moving the slider writes the bool.
        _tmpProp.OnValueChanged += x => prop.Value = x == 1;
        _binder = Meltetor.UI.EnumBinder.Bind(gameObject, labelTemplate, valueLabel, graduation, _tmpProp, new Vector2Int(0, 1), enums);
    }

    /// <summary>
    /// The title is written before the template's LocalizedText is processed, and processing runs
    /// at most once per template.
    /// </summary>
    void RefreshLabelTemplate(string title) {
        if (!string.IsNullOrEmpty(title)) {
            labelTemplate.text = title;
        }
        Meltetor.UI.LocalizedText localizedText = labelTemplate.GetComponent<Meltetor.UI.LocalizedText>();
        if (localizedText != null && !localizedText.Processed) {
            localizedText.Process();
        }
    }
}
