// Stand-in for the enums of DOTween (DG.Tweening, by Demigiant), written for this project.
namespace DG.Tweening
{
    public enum RotateMode
    {
        /// <summary>The shortest way, never more than 360 degrees.</summary>
        Fast
    }
}
