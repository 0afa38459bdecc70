// Stand-in for DG.Tweening.TweenExtensions (DOTween, by Demigiant), written for this project: killing
// a tween.
namespace DG.Tweening
{
    public static class TweenExtensions
    {
        private static bool Valid(Tween t)
        {
            return t != null && t.active && t.sequenceParent == null;
        }

        /// <summary>Kills the tween.</summary>
        public static void Kill(this Tween t)
        {
            if (Valid(t)) t.DoKill();
        }
    }
}
