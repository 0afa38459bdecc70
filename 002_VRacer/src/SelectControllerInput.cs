/*
 * Lets the player rebind one button of the default input to whichever controller control they
 * press next. The target is a public field of DefaultInput, looked up by name through reflection
 * in Start and read or written through SelectedTriggerButton. StartSelection turns off the
 * EventSystem and starts WaitForPress, which hands over to WaitForRelease. Only after release is
 * the field written, the input reinitialised and the EventSystem turned back on.
 */
using Meltetor;
using Meltetor.UI;
using Meltetor.VR;
using System.Collections;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectControllerInput : MonoBehaviour {
    public string fieldName;
    public bool isAxis;
    public TextMeshProUGUI buttonLabel;

    private EventSystem _evt;
    private FieldInfo _field;
    private DefaultInput _input;

    protected VRInput.Button SelectedTriggerButton {
        // The named field must exist and hold a VRInput.Button for this cast and the reflection
        // calls to work.
        get { return (VRInput.Button)_field.GetValue(_input); }
        set { _field.SetValue(_input, value); }
    }

    private void Start() {
        _input = InputController.Instance.DefaultInput;
        var fields = _input.GetType().GetFields();
        _field = null;
        foreach (var f in fields) {
            if (f.Name == fieldName) {
                _field = f;
            }
        }

        Refresh();
    }

    public void Refresh() {
        buttonLabel.text = VRInput.GetTrigger(SelectedTriggerButton)
            .DisplayName(LocalSettingsManager.Instance.Settings.controllerType.Value);
    }

    public void StartSelection() {
        buttonLabel.text = LocalizationManager.Instance.Get("options.select control");
        _evt = EventSystem.current;
        // It stays off until WaitForRelease has stored the new mapping.
        _evt.enabled = false;
        StartCoroutine(WaitForPress());
    }

    VRTrigger pressed;

    IEnumerator WaitForPress() {
        string n;
        while (true) {
            pressed = VRInput.GetFirstPressed(!isAxis);

            if (pressed == null) {
                yield return Globals.waitForEndOfFrame;
                continue;
            }

            n = VRInput.GetTrigger(pressed.mapping).DisplayName(LocalSettingsManager.Instance.Settings.controllerType.Value);
            string compareString = n.ToLower();
            // Presses whose display name ends in up, down, left or right, in any letter case, are
            // ignored, so directional inputs cannot be picked.
            if (compareString.EndsWith("up") || compareString.EndsWith("down") || compareString.EndsWith("left") ||
                compareString.EndsWith("right")) {
                yield return Globals.waitForEndOfFrame;
                continue;
            }

            break;
        }

        buttonLabel.text = n;
        StartCoroutine(WaitForRelease());
    }

    IEnumerator WaitForRelease() {
        while (pressed.IsDown()) {
            yield return Globals.waitForEndOfFrame;
        }
        // One more frame passes after release before the mapping is stored and the EventSystem
        // comes back.
        yield return Globals.waitForEndOfFrame;
        SelectedTriggerButton = pressed.mapping;
        _input.Init();
        _evt.enabled = true;
    }
}
