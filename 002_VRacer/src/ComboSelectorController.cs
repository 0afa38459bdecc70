/*
 * Cycles an integer property through a label array with previous and next buttons, and shows the
 * label for the current value. Bind subscribes to the property and to both buttons, and OnDestroy
 * drops the property subscription.
 */
using DG.Tweening;
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ComboSelectorController : MonoBehaviour {
    public TextMeshProUGUI valueLabel;
    private Meltetor.UI.EnumBinder _binder;

    public Button previous;
    public Button next;

    private PropertyController<int> _prop;
    private string[] _enums;
    private Vector2Int _range;

    public void Bind(PropertyController<int> prop, string[] enums) {
        Vector2Int range = new Vector2Int(0, enums.Length - 1);
        Bind(prop, enums, range);
    }

    public void Bind(PropertyController<int> prop, string[] enums, Vector2Int range) {
        _prop = prop;
        _enums = enums;
        _range = range;
        _prop.OnValueChanged += Refresh;
        
        previous.onClick.AddListener(Previous);
        next.onClick.AddListener(Next);
    }

    void Next() {
        // Wraps around: with range 0..3, Next from 3 gives 0, and Previous from 0 gives 3.
        _prop.Value = _prop.Value + 1 > _range.y ? _range.x : _prop.Value + 1;
    }

    void Previous() {
        _prop.Value = _prop.Value - 1 < _range.x ? _range.y : _prop.Value - 1;
    }

    void Refresh(int value) {
        // Values are used as indices into the labels, so the range must lie within the array.
        valueLabel.text = _enums[value];
    }

    private void OnDestroy() {
        _prop.OnValueChanged -= Refresh;
    }
}
