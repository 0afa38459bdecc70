using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A VR button drawn as a circle that takes the highlighted color while the pointer is on it,
/// with a progress circle for the hover fill.
/// </summary>
public class VRSimpleButton : VRButtonBase
{
    public Image circle;
    public Image progressCircle;
    public Color highlightedColor = Color.white;

    protected bool _isHighlighted => Hovered;
}
