using UnityEngine.UI;

/// <summary>
/// A VR button whose fill image shows the hover progress.
/// </summary>
public class VRFillButton : VRButtonBase
{
    public Image fill;

    protected virtual void LateUpdate()
    {
        if (fill)
        {
            fill.fillAmount = Hovered ? 1f : 0f;
        }
    }
}
