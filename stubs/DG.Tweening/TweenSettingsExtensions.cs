// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween, by Demigiant), written for this
// project: the chainable settings of tweens (ease, delay, loops, update mode, callbacks) and the
// building of sequences. Settings change a tween only before it starts, as in DOTween.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        private static bool Valid(Tween t)
        {
            if (t != null && t.active) return true;
            if (DOTween.logBehaviour == LogBehaviour.Verbose) Debug.LogWarning("DOTween: the tween is null or was killed");
            return false;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            return SetAutoKill(t, true);
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (Valid(t)) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetId<T>(this T t, object objectId) where T : Tween
        {
            if (Valid(t)) t.id = objectId;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (Valid(t)) t.target = target;
            return t;
        }

        /// <summary>loops -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (!Valid(t) || t.startupDone) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!Valid(t) || t.startupDone) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (!Valid(t)) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            t.easePeriod = DOTween.defaultEasePeriod;
            return t;
        }

        /// <summary>overshoot: for the Back eases (default 1.70158) and the amplitude of Elastic ones.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (!Valid(t)) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = overshoot;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            if (!Valid(t)) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = amplitude;
            t.easePeriod = period;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!Valid(t) || t.startupDone || t.sequenceParent != null) return t;
            t.SetDelay(delay);
            return t;
        }

        /// <summary>The end value is added to the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween
        {
            return SetRelative(t, true);
        }

        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween
        {
            if (!Valid(t) || t.startupDone || t.isFrom) return t;
            t.isRelative = isRelative;
            return t;
        }

        /// <summary>The duration given is a speed (units per second).</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween
        {
            return SetSpeedBased(t, true);
        }

        public static T SetSpeedBased<T>(this T t, bool isSpeedBased) where T : Tween
        {
            if (!Valid(t) || t.startupDone || t is Sequence) return t;
            t.isSpeedBased = isSpeedBased;
            return t;
        }

        /// <summary>isIndependentUpdate: runs on unscaled time, ignoring Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (Valid(t)) t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            if (!Valid(t)) return t;
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>Tweens from the given value to the current one; the from value is written at once.</summary>
        public static T From<T>(this T t) where T : Tweener
        {
            return From(t, false);
        }

        public static T From<T>(this T t, bool isRelative) where T : Tweener
        {
            if (!Valid(t) || t.startupDone) return t;
            t.SetFrom(isRelative);
            return t;
        }

        // ---- callbacks ----

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onStart = action;
            return t;
        }

        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onPlay = action;
            return t;
        }

        public static T OnPause<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onPause = action;
            return t;
        }

        public static T OnRewind<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onRewind = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onUpdate = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onStepComplete = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (Valid(t)) t.onKill = action;
            return t;
        }

        // ---- sequences ----

        /// <summary>Adds t at the end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (Valid(s)) s.AppendTween(t);
            return s;
        }

        /// <summary>Adds t at the start of the sequence, moving everything else later by its length.</summary>
        public static Sequence Prepend(this Sequence s, Tween t)
        {
            if (Valid(s)) s.PrependTween(t);
            return s;
        }

        /// <summary>Adds t at the position of the last tween appended, joined or inserted.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (Valid(s)) s.JoinTween(t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (Valid(s)) s.InsertTween(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Valid(s)) s.AddInterval(interval);
            return s;
        }

        public static Sequence PrependInterval(this Sequence s, float interval)
        {
            if (Valid(s)) s.AddPrependInterval(interval);
            return s;
        }

        /// <summary>Calls callback when the sequence reaches its current end; a null callback is ignored.</summary>
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (Valid(s)) s.AddCallback(s.duration, callback);
            return s;
        }

        public static Sequence PrependCallback(this Sequence s, TweenCallback callback)
        {
            if (Valid(s)) s.AddPrependCallback(callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (Valid(s)) s.AddCallback(atPosition, callback);
            return s;
        }
    }
}
