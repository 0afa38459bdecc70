using System;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// A VR fill button that stays selected when clicked. Buttons of one group (0 or more) act as
/// radio buttons: selecting one deselects the others; group -1 is a standalone switch. Unless
/// mayBeUnselected, a click on the selected button keeps it selected.
/// </summary>
public class VRFillToggleButton : VRFillButton
{
    [Serializable]
    public class ToggleEvent : UnityEvent<bool> { }

    private static readonly List<VRFillToggleButton> _all = new List<VRFillToggleButton>();

    public int group = -1;
    public bool mayBeUnselected;
    public ToggleEvent onToggleChanged = new ToggleEvent();

    private bool _selected;

    public bool Selected
    {
        get => _selected;
        set
        {
            if (_selected == value)
            {
                return;
            }
            _selected = value;
            if (_selected && group >= 0)
            {
                foreach (VRFillToggleButton other in _all.ToArray())
                {
                    if (other != this && other.group == group)
                    {
                        other.Selected = false;
                    }
                }
            }
            onToggleChanged.Invoke(_selected);
        }
    }

    private void Awake()
    {
        _all.Add(this);
        onClick.AddListener(() => Selected = mayBeUnselected ? !Selected : true);
    }

    private void OnDestroy()
    {
        _all.Remove(this);
    }
}
