// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: the live
// tweens, ticked by the engine's frame loop (after Update) and dropped when the host resets the
// engine.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> s_Tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.OnUpdate += () => Tick(Time.deltaTime, Time.unscaledDeltaTime);
            Engine.OnReset += Reset;
        }

        /// <summary>Makes sure the engine hooks are in place.</summary>
        internal static void Init()
        {
        }

        internal static void Register(Tween t)
        {
            t.createdFrame = Time.frameCount;
            s_Tweens.Add(t);
        }

        /// <summary>Ticks the tweens. A tween starts in the frame after the one it was created in.</summary>
        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null) continue;
                if (t.createdFrame == Time.frameCount) continue;
                if (t.TargetDestroyed)
                {
                    t.KillSilently();
                    continue;
                }
                float dt = t.isIndependentUpdate ? unscaledDeltaTime : deltaTime;
                try
                {
                    t.Update(dt);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose getter or setter fails is killed.
                    Debug.LogWarning("DOTween: a tween failed and was killed ► " + e.Message + "\n\n" + e);
                    t.KillSilently();
                }
            }
            s_Tweens.RemoveAll(x => !x.active);
        }

        /// <summary>Kills the live tweens whose target is target, without their callbacks; gives how many.</summary>
        internal static int Kill(object target)
        {
            int killed = 0;
            foreach (Tween t in s_Tweens)
            {
                if (!t.active || t.sequenceParent != null || !ReferenceEquals(t.target, target)) continue;
                t.KillSilently();
                killed++;
            }
            return killed;
        }

        private static void Reset()
        {
            foreach (Tween t in s_Tweens) t.KillSilently();
            s_Tweens.Clear();
            DOTween.ResetSettings();
        }
    }
}
