/*
 * Shows or hides the attached Canvas following the hud local setting. It applies the current value
 * at start, then follows changes until destroyed.
 */
using UnityEngine;

public class HeadHUD : JMonoBehaviour
{

    private Canvas _canvas;
    void Start()
    {
        _canvas = GetComponent<Canvas>();
        LocalSettingsManager.Instance.Settings.hud.OnValueChanged += OnHudChanged;
        _canvas.enabled = LocalSettingsManager.Instance.Settings.hud.Value;
    }

    private void OnHudChanged(bool x)
    {
        _canvas.enabled = x;
    }

    void OnDestroy()
    {
        if (LocalSettingsManager.Exists)
            LocalSettingsManager.Instance.Settings.hud.OnValueChanged -= OnHudChanged;
    }
}
