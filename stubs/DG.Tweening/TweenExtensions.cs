// Stand-in for DG.Tweening.TweenExtensions (DOTween, by Demigiant), written for this project: control
// and state of a tween (play, pause, kill, complete, goto, elapsed time, waiting in a coroutine).
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        private static bool Valid(Tween t)
        {
            if (t != null && t.active && t.sequenceParent == null) return true;
            if (DOTween.logBehaviour == LogBehaviour.Verbose) Debug.LogWarning("DOTween: the tween is null, killed or nested in a Sequence");
            return false;
        }

        /// <summary>Kills the tween; with complete it first goes to its end (OnComplete called).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Valid(t)) return;
            if (complete) t.DoComplete(false);
            if (t.active) t.DoKill();
        }

        /// <summary>Goes to the end (no effect with infinite loops) and calls OnComplete.</summary>
        public static void Complete(this Tween t)
        {
            Complete(t, false);
        }

        /// <summary>withCallbacks: a sequence also calls the callbacks it jumps over.</summary>
        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (Valid(t)) t.DoComplete(withCallbacks);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Valid(t)) t.DoPlay();
            return t;
        }

        /// <summary>Tweens here only play forward, so this is Play.</summary>
        public static void PlayForward(this Tween t)
        {
            if (Valid(t)) t.DoPlay();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (Valid(t)) t.DoPause();
            return t;
        }

        public static void TogglePause(this Tween t)
        {
            if (!Valid(t)) return;
            if (t.isPlaying) t.DoPause();
            else t.DoPlay();
        }

        /// <summary>Back to the start (start values written) and paused.</summary>
        public static void Rewind(this Tween t, bool includeDelay = true)
        {
            if (Valid(t)) t.DoRewind(includeDelay);
        }

        public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1f)
        {
            if (Valid(t)) t.DoRestart(includeDelay, changeDelayTo);
        }

        /// <summary>Sends the tween to a time (loops included, delay excluded), paused unless andPlay.</summary>
        public static void Goto(this Tween t, float to, bool andPlay = false)
        {
            if (Valid(t)) t.DoGoto(to, andPlay);
        }

        // ---- state ----

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.active && t.isPlaying;
        }

        public static bool IsComplete(this Tween t)
        {
            return t != null && t.active && t.isComplete;
        }

        public static bool IsInitialized(this Tween t)
        {
            return t != null && t.active && t.startupDone;
        }

        public static int CompletedLoops(this Tween t)
        {
            return t == null || !t.active ? 0 : t.completedLoops;
        }

        public static int Loops(this Tween t)
        {
            return t == null || !t.active ? 0 : t.loops;
        }

        public static float Delay(this Tween t)
        {
            return t == null || !t.active ? 0f : t.delay;
        }

        /// <summary>Duration of one loop, or of all loops (infinite with infinite loops), delay excluded.</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (!includeLoops) return t.duration;
            return (float)t.FullDuration;
        }

        public static float Elapsed(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            if (includeLoops) return (float)t.fullPosition;
            if (t.duration <= 0f) return 0f;
            if (t.isComplete) return t.duration;
            return (float)(t.fullPosition - (double)t.completedLoops * t.duration);
        }

        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active) return 0f;
            float total = t.Duration(includeLoops);
            if (float.IsInfinity(total)) return 0f;
            if (total <= 0f) return t.isComplete ? 1f : 0f;
            return Mathf.Clamp01(t.Elapsed(includeLoops) / total);
        }

        /// <summary>For a coroutine: yield return tween.WaitForCompletion() waits until the tween
        /// completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenWait(t);
        }
    }
}
