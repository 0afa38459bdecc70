// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: the easing
// of tweeners, DOTween's default curve (OutQuad), mapping a normalized time 0..1 to an eased 0..1.
namespace DG.Tweening.Core.Easing
{
    internal static class EaseManager
    {
        /// <summary>Eased value of t (0..1). 0 and 1 map exactly to 0 and 1.</summary>
        internal static float Evaluate(float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            return -t * (t - 2f);
        }
    }
}
