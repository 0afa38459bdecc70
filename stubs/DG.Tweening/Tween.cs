// Stand-in for DG.Tweening.Tween (DOTween, by Demigiant), written for this project: the timeline that
// tweeners and sequences share (delay, loops, play state, callbacks). TweenManager runs it in game
// time; the subclasses write the values.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        private const double Epsilon = 1e-6;
        private const int MaxLoopsPerMove = 100000;

        /// <summary>Scales this tween's own time (on top of DOTween.timeScale).</summary>
        public float timeScale = 1f;

        /// <summary>Set by SetId; DOTween.Kill and the like find tweens by it.</summary>
        public object id;

        /// <summary>Set by the shortcuts (DOMove ...) and SetTarget. A tween whose target (a
        /// UnityEngine.Object) was destroyed is killed silently.</summary>
        public object target { get; internal set; }

        internal TweenCallback onStart;
        internal TweenCallback onPlay;
        internal TweenCallback onPause;
        internal TweenCallback onRewind;
        internal TweenCallback onUpdate;
        internal TweenCallback onStepComplete;
        internal TweenCallback onComplete;
        internal TweenCallback onKill;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType;
        internal float easeOvershootOrAmplitude;
        internal float easePeriod;
        internal bool isIndependentUpdate;
        internal UpdateType updateType;
        internal bool autoKill;
        internal bool isRelative;
        internal bool isSpeedBased;
        internal bool isFrom;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startupDone;
        internal bool delayComplete = true;
        internal float elapsedDelay;
        internal double fullPosition;
        internal int completedLoops;
        internal Sequence sequenceParent;
        internal int createdFrame;

        private bool m_StartFired;
        private bool m_PlayPending = true;
        private bool m_AtLoopStart = true;

        internal Tween()
        {
            easeType = DOTween.defaultEaseType;
            easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            easePeriod = DOTween.defaultEasePeriod;
            autoKill = DOTween.defaultAutoKill;
            loopType = DOTween.defaultLoopType;
            isIndependentUpdate = DOTween.defaultTimeScaleIndependent;
            updateType = DOTween.defaultUpdateType;
            TweenManager.Register(this);
        }

        /// <summary>Length of all loops, delay excluded: infinite with infinite loops, 0 for a zero-length tween.</summary>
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

        /// <summary>A Restart or Incremental loop begins.</summary>
        internal virtual void BeginLoop(int loopIndex) { }

        internal virtual void KillChildren() { }

        // ---- running ----

        internal bool EnsureStarted()
        {
            if (startupDone) return true;
            if (!Startup()) return false;
            startupDone = true;
            if (!m_StartFired)
            {
                m_StartFired = true;
                Fire(onStart);
            }
            return true;
        }

        /// <summary>One tick of the manager: dt seconds of this tween's time.</summary>
        internal void Update(float dt)
        {
            if (!active || !isPlaying) return;
            dt *= timeScale;
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay - (float)Epsilon) return;
                dt = Math.Max(0f, elapsedDelay - delay);
                elapsedDelay = delay;
                delayComplete = true;
            }
            if (!EnsureStarted())
            {
                KillSilently();
                return;
            }
            if (!active) return;
            if (m_PlayPending)
            {
                m_PlayPending = false;
                Fire(onPlay);
                if (!active || !isPlaying) return;
            }
            MoveTo(fullPosition + dt, true, true);
            if (active && isComplete && autoKill) DoKill();
        }

        /// <summary>Goes to position (seconds from the start, loops included, delay excluded). Going
        /// forward fires the sequence callbacks passed when internalCallbacks, and this tween's
        /// OnUpdate / OnStepComplete / OnComplete when tweenCallbacks.</summary>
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

            int steps = 0;
            bool completedNow = false;
            if (duration <= 0f)
            {
                int last = loops < 0 ? 0 : Math.Max(loops, 1) - 1;
                ApplyLoop(last, 0.0, 0.0, m_AtLoopStart, internalCallbacks);
                m_AtLoopStart = false;
                if (!active) return;
                fullPosition = 0.0;
                completedLoops = last + 1;
                steps = 1;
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
                    steps++;
                    fullPosition = loopEnd;
                    if (loops >= 0 && loopIndex >= Math.Max(loops, 1))
                    {
                        completedNow = true;
                        break;
                    }
                    loopStart = loopEnd;
                    from = 0.0;
                    if (loopType != LoopType.Yoyo)
                    {
                        BeginLoop(loopIndex);
                        m_AtLoopStart = true;
                    }
                }
            }
            if (completedNow)
            {
                isComplete = true;
                isPlaying = false;
            }
            if (!tweenCallbacks) return;
            Fire(onUpdate);
            for (int i = 0; i < steps && active; i++) Fire(onStepComplete);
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
            isPlaying = false;
            KillChildren();
            Fire(onKill);
        }

        internal void KillSilently()
        {
            active = false;
            isPlaying = false;
            KillChildren();
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || isComplete) return;
            // Infinite loops have no end to go to.
            if (loops < 0 && duration > 0f) return;
            delayComplete = true;
            elapsedDelay = delay;
            MoveTo(FullDuration, withCallbacks, true);
            if (active && isComplete && autoKill) DoKill();
        }

        internal void DoGoto(float to, bool andPlay)
        {
            if (!active) return;
            delayComplete = true;
            elapsedDelay = delay;
            MoveTo(to, false, false);
            if (!active) return;
            if (isComplete && autoKill)
            {
                DoKill();
                return;
            }
            if (andPlay && !isComplete) DoPlay();
            else isPlaying = false;
        }

        internal void DoPlay()
        {
            if (!active || isComplete || isPlaying) return;
            isPlaying = true;
            m_PlayPending = true;
        }

        internal void DoPause()
        {
            if (!active || !isPlaying) return;
            isPlaying = false;
            Fire(onPause);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (!active) return;
            isPlaying = false;
            if (startupDone) GoBack(0.0);
            fullPosition = 0.0;
            completedLoops = 0;
            isComplete = false;
            m_AtLoopStart = true;
            if (includeDelay)
            {
                elapsedDelay = 0f;
                delayComplete = delay <= 0f;
            }
            Fire(onRewind);
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!active) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            DoRewind(includeDelay);
            if (!active) return;
            isPlaying = true;
            m_PlayPending = true;
        }

        internal void SetDelay(float value)
        {
            delay = Math.Max(0f, value);
            elapsedDelay = 0f;
            delayComplete = delay <= 0f;
        }

        /// <summary>Calls a callback as DOTween's safe mode does: an exception in it is logged as a
        /// warning and the tween goes on.</summary>
        internal void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            if (!DOTween.useSafeMode)
            {
                callback();
                return;
            }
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
