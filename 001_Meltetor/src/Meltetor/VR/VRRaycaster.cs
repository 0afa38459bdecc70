using UnityEngine.UI;

namespace Meltetor.VR
{
    /// <summary>
    /// The raycaster of the canvases the VR pointer works on. VRInputModule casts its pointer ray
    /// against the canvas of every enabled GraphicRaycaster, so this one casts as its base does:
    /// it marks the VR canvases, which panels switch on and off apart from the raycasters used
    /// with a mouse.
    /// </summary>
    public class VRRaycaster : GraphicRaycaster
    {
    }
}
