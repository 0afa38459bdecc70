// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween, by Demigiant), written for this
// project: the chainable settings of tweens (loops, OnComplete) and the building of sequences.
// Settings change a tween only before it starts, as in DOTween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        private static bool Valid(Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>loops -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (!Valid(t) || t.startupDone) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        // ---- callbacks ----

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onComplete = action;
            return t;
        }

        // ---- sequences ----

        /// <summary>Adds t at the end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (Valid(s)) s.AppendTween(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Valid(s)) s.AddInterval(interval);
            return s;
        }

        /// <summary>Calls callback when the sequence reaches its current end; a null callback is ignored.</summary>
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Valid(s)) s.AddCallback(s.duration, callback);
            return s;
        }
    }
}
