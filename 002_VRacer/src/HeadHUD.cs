using UnityEngine;

public class HeadHUD : JMonoBehaviour
{

    private Canvas _canvas;
    void Start()
    {
        _canvas = GetComponent<Canvas>();
        // The canvas follows the HUD setting as it changes.
        LocalSettingsManager.Instance.Settings.hud.OnValueChanged += (x) => _canvas.enabled = x;
        _canvas.enabled = LocalSettingsManager.Instance.Settings.hud.Value;
    }
}
