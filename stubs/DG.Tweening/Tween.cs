// Stand-in for DG.Tweening.Tween (DOTween, by Demigiant), written for this project: the timeline that
// tweeners and sequences share (loops, play state, callbacks). TweenManager runs it in game time;
// the subclasses write the values.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        private const double Epsilon = 1e-6;
        private const int MaxLoopsPerMove = 100000;

        /// <summary>Set by the shortcuts (DOScale ...). A tween whose target (a UnityEngine.Object)
        /// was destroyed is killed silently.</summary>
        internal object target;

        internal TweenCallback onComplete;

        internal float duration;
        internal int loops = 1;
        internal bool isIndependentUpdate;

        internal bool active = true;
        internal bool isComplete;
        internal bool startupDone;
        internal double fullPosition;
        internal int completedLoops;
        internal Sequence sequenceParent;
        internal int createdFrame;

        private bool m_AtLoopStart = true;

        internal Tween()
        {
            isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            TweenManager.Register(this);
        }

        /// <summary>Length of all loops: infinite with infinite loops, 0 for a zero-length tween.</summary>
        internal double FullDuration
        {
            get
            {
                if (duration <= 0f) return 0.0;
                if (loops < 0) return double.PositiveInfinity;
                return (double)duration * Math.Max(loops, 1);
            }
        }

        internal bool TargetDestroyed
        {
            get
            {
                UnityEngine.Object o = target as UnityEngine.Object;
                return !ReferenceEquals(o, null) && UnityEngine.Object.IsNull(o);
            }
        }

        // ---- what the subclasses do ----

        /// <summary>Captures the start values, once, when the tween first plays. False when it can't run.</summary>
        internal abstract bool Startup();

        /// <summary>Writes the state at toPosition of loop loopIndex, coming from fromPosition of the same
        /// loop (fromPosition itself included when fromInclusive).</summary>
        internal abstract void ApplyLoop(int loopIndex, double fromPosition, double toPosition, bool fromInclusive, bool internalCallbacks);

        /// <summary>Writes the start values again (tweens that started only).</summary>
        internal abstract void RewindValues();

        /// <summary>A loop begins again.</summary>
        internal virtual void BeginLoop(int loopIndex) { }

        internal virtual void KillChildren() { }

        // ---- running ----

        internal bool EnsureStarted()
        {
            if (startupDone) return true;
            if (!Startup()) return false;
            startupDone = true;
            return true;
        }

        /// <summary>One tick of the manager: dt seconds of this tween's time.</summary>
        internal void Update(float dt)
        {
            if (!active) return;
            if (!EnsureStarted())
            {
                KillSilently();
                return;
            }
            if (!active) return;
            MoveTo(fullPosition + dt, true, true);
            if (active && isComplete) DoKill();
        }

        /// <summary>Goes to position (seconds from the start, loops included). Going forward fires the
        /// sequence callbacks passed when internalCallbacks, and this tween's OnComplete when
        /// tweenCallbacks.</summary>
        internal void MoveTo(double position, bool internalCallbacks, bool tweenCallbacks)
        {
            if (!active) return;
            if (!EnsureStarted())
            {
                KillSilently();
                return;
            }
            double full = FullDuration;
            if (position < 0.0) position = 0.0;
            if (position >= full - Epsilon) position = full;
            if (position < fullPosition - Epsilon)
            {
                GoBack(position);
                return;
            }
            if (isComplete) return;

            bool completedNow = false;
            if (duration <= 0f)
            {
                int last = loops < 0 ? 0 : Math.Max(loops, 1) - 1;
                ApplyLoop(last, 0.0, 0.0, m_AtLoopStart, internalCallbacks);
                m_AtLoopStart = false;
                if (!active) return;
                fullPosition = 0.0;
                completedLoops = last + 1;
                completedNow = true;
            }
            else
            {
                int loopIndex = completedLoops;
                double loopStart = (double)loopIndex * duration;
                double from = Math.Max(0.0, fullPosition - loopStart);
                for (int guard = 0; guard < MaxLoopsPerMove; guard++)
                {
                    double loopEnd = loopStart + duration;
                    bool reachesEnd = position >= loopEnd - Epsilon;
                    double to = reachesEnd ? duration : position - loopStart;
                    if (to < Epsilon) to = 0.0;
                    ApplyLoop(loopIndex, from, to, m_AtLoopStart, internalCallbacks);
                    m_AtLoopStart = false;
                    if (!active) return;
                    if (!reachesEnd)
                    {
                        fullPosition = Math.Max(loopStart, position);
                        break;
                    }
                    loopIndex++;
                    completedLoops = loopIndex;
                    fullPosition = loopEnd;
                    if (loops >= 0 && loopIndex >= Math.Max(loops, 1))
                    {
                        completedNow = true;
                        break;
                    }
                    loopStart = loopEnd;
                    from = 0.0;
                    BeginLoop(loopIndex);
                    m_AtLoopStart = true;
                }
            }
            if (completedNow) isComplete = true;
            if (!tweenCallbacks) return;
            if (completedNow && active) Fire(onComplete);
        }

        /// <summary>Back to the start (start values written), then silently forward to position.</summary>
        internal void GoBack(double position)
        {
            if (startupDone) RewindValues();
            fullPosition = 0.0;
            completedLoops = 0;
            isComplete = false;
            m_AtLoopStart = true;
            if (position > 0.0) MoveTo(position, false, false);
        }

        // ---- control (TweenExtensions) ----

        internal void DoKill()
        {
            if (!active) return;
            active = false;
            KillChildren();
        }

        internal void KillSilently()
        {
            active = false;
            KillChildren();
        }

        /// <summary>Calls a callback as DOTween's safe mode does: an exception in it is logged as a
        /// warning and the tween goes on.</summary>
        internal void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of ► " + e.Message + "\n\n" + e);
            }
        }
    }
}
