/*
 * Holds the settings for a custom-track toggle: the toggle, both track selectors, a rotation speed
 * and a Show flag that starts true.
 */
using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using VRacer.UI.View;

public class UICustomTrackToggle : JMonoBehaviour
{
    public Toggle customTrackToggle;
    bool _display;
    bool _ready;

    public float customTrackRotationSpeed=90f;

    public UITrackSelector trackSelector;
    public UICustomTrackSelector customTrackSelector;

    private bool _show=true;
    public bool Show {get{return _show;} set{_show=value;}}
}
