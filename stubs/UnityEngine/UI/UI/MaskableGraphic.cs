// Stand-in for UnityEngine.UI.MaskableGraphic (Unity UI package), written for this project: plain,
// a Graphic that masks may clip.
namespace UnityEngine.UI
{
    public abstract class MaskableGraphic : Graphic
    {
    }
}
