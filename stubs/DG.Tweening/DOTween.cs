// Stand-in for DG.Tweening.DOTween (DOTween, by Demigiant), written for this project: the global
// settings, the generic To tweens, Sequence() and the calls that act on tweens by target or id.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static class DOTween
    {
        private sealed class InitResult : IDOTweenInit
        {
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) { return this; }
        }

        public static bool useSafeMode;
        public static LogBehaviour logBehaviour;
        /// <summary>Scales the time of every tween.</summary>
        public static float timeScale;
        public static Ease defaultEaseType;
        public static float defaultEaseOvershootOrAmplitude;
        public static float defaultEasePeriod;
        public static bool defaultAutoKill;
        public static LoopType defaultLoopType;
        /// <summary>New tweens run on unscaled time (as SetUpdate(true)).</summary>
        public static bool defaultTimeScaleIndependent;
        public static UpdateType defaultUpdateType;
        public static bool defaultRecyclable;

        static DOTween()
        {
            ResetSettings();
            TweenManager.Init();
        }

        internal static void ResetSettings()
        {
            useSafeMode = true;
            logBehaviour = LogBehaviour.ErrorsOnly;
            timeScale = 1f;
            defaultEaseType = Ease.OutQuad;
            defaultEaseOvershootOrAmplitude = 1.70158f;
            defaultEasePeriod = 0f;
            defaultAutoKill = true;
            defaultLoopType = LoopType.Restart;
            defaultTimeScaleIndependent = false;
            defaultUpdateType = UpdateType.Normal;
            defaultRecyclable = false;
        }

        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            if (recycleAllByDefault.HasValue) defaultRecyclable = recycleAllByDefault.Value;
            if (useSafeMode.HasValue) DOTween.useSafeMode = useSafeMode.Value;
            if (logBehaviour.HasValue) DOTween.logBehaviour = logBehaviour.Value;
            return new InitResult();
        }

        // ---- tweens of any value ----

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, ValueOps.Float);
        }

        public static Tweener To(DOGetter<double> getter, DOSetter<double> setter, double endValue, float duration)
        {
            return new ValueTweener<double>(getter, setter, endValue, duration, ValueOps.Double);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTweener<int>(getter, setter, endValue, duration, ValueOps.Int);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new ValueTweener<Vector2>(getter, setter, endValue, duration, ValueOps.Vector2);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(getter, setter, endValue, duration, ValueOps.Vector3);
        }

        public static Tweener To(DOGetter<Vector4> getter, DOSetter<Vector4> setter, Vector4 endValue, float duration)
        {
            return new ValueTweener<Vector4>(getter, setter, endValue, duration, ValueOps.Vector4);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new ValueTweener<Color>(getter, setter, endValue, duration, ValueOps.Color);
        }

        /// <summary>A virtual tween: calls setter with values from startValue to endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float v = startValue;
            return To(() => v, x => { v = x; setter(x); }, endValue, duration);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        // ---- by target or id ----

        private static List<Tween> Matching(object targetOrId)
        {
            List<Tween> result = new List<Tween>();
            foreach (Tween t in TweenManager.TopLevel())
            {
                if (targetOrId == null || Same(t.target, targetOrId) || Same(t.id, targetOrId)) result.Add(t);
            }
            return result;
        }

        private static bool Same(object a, object b)
        {
            if (a == null || b == null) return false;
            if (ReferenceEquals(a, b)) return true;
            // Ids may be strings or numbers compared by value; targets are compared by reference.
            if (a is UnityEngine.Object || b is UnityEngine.Object) return false;
            return a.Equals(b);
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            return KillList(Matching(targetOrId), complete);
        }

        public static int KillAll(bool complete = false)
        {
            return KillList(TweenManager.TopLevel(), complete);
        }

        private static int KillList(List<Tween> list, bool complete)
        {
            int count = 0;
            foreach (Tween t in list)
            {
                if (!t.active) continue;
                if (complete) t.DoComplete(false);
                if (t.active) t.DoKill();
                count++;
            }
            return count;
        }

        /// <summary>Kills every tween.</summary>
        public static void Clear(bool destroy = false)
        {
            foreach (Tween t in TweenManager.TopLevel()) t.KillSilently();
        }

        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
        {
            if (targetOrId == null) return false;
            foreach (Tween t in Matching(targetOrId))
            {
                if (!alsoCheckIfIsPlaying || t.isPlaying) return true;
            }
            return false;
        }

        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                if (t.isComplete || (t.loops < 0 && t.duration > 0f)) continue;
                t.DoComplete(withCallbacks);
                count++;
            }
            return count;
        }

        public static int Pause(object targetOrId)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                if (!t.isPlaying) continue;
                t.DoPause();
                count++;
            }
            return count;
        }

        public static int Play(object targetOrId)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                if (t.isPlaying || t.isComplete) continue;
                t.DoPlay();
                count++;
            }
            return count;
        }

        /// <summary>Plays forward; tweens here only play forward, so this is Play.</summary>
        public static int PlayForward(object targetOrId)
        {
            return Play(targetOrId);
        }

        public static int Restart(object targetOrId, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                t.DoRestart(includeDelay, changeDelayTo);
                count++;
            }
            return count;
        }

        public static int Rewind(object targetOrId, bool includeDelay = true)
        {
            if (targetOrId == null) return 0;
            int count = 0;
            foreach (Tween t in Matching(targetOrId))
            {
                t.DoRewind(includeDelay);
                count++;
            }
            return count;
        }

        /// <summary>Ticks the tweens set to UpdateType.Manual.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            TweenManager.Tick(UpdateType.Manual, deltaTime, unscaledDeltaTime, true);
        }
    }
}
