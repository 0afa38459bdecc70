// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: the live
// tweens, ticked by the engine's frame loop (after Update, or after LateUpdate for UpdateType.Late)
// and dropped when the host resets the engine.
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
            Engine.OnUpdate += () => Tick(UpdateType.Normal, Time.deltaTime, Time.unscaledDeltaTime, false);
            Engine.OnLateUpdate += () => Tick(UpdateType.Late, Time.deltaTime, Time.unscaledDeltaTime, false);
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

        /// <summary>The live tweens that are not nested in a sequence.</summary>
        internal static List<Tween> TopLevel()
        {
            List<Tween> result = new List<Tween>();
            foreach (Tween t in s_Tweens)
            {
                if (t.active && t.sequenceParent == null) result.Add(t);
            }
            return result;
        }

        /// <summary>Ticks the tweens of one update type. A tween starts in the frame after the one it
        /// was created in.</summary>
        internal static void Tick(UpdateType type, float deltaTime, float unscaledDeltaTime, bool manual)
        {
            foreach (Tween t in s_Tweens.ToArray())
            {
                if (!t.active || t.sequenceParent != null) continue;
                UpdateType tweenType = t.updateType == UpdateType.Fixed ? UpdateType.Normal : t.updateType;
                if (tweenType != type) continue;
                if (!manual && t.createdFrame == Time.frameCount) continue;
                if (t.TargetDestroyed)
                {
                    t.KillSilently();
                    continue;
                }
                float dt = (t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * DOTween.timeScale;
                try
                {
                    t.Update(dt);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a tween whose getter or setter fails is killed.
                    if (!DOTween.useSafeMode) throw;
                    Debug.LogWarning("DOTween: a tween failed and was killed ► " + e.Message + "\n\n" + e);
                    t.KillSilently();
                }
            }
            s_Tweens.RemoveAll(x => !x.active);
        }

        private static void Reset()
        {
            foreach (Tween t in s_Tweens) t.KillSilently();
            s_Tweens.Clear();
            DOTween.ResetSettings();
        }
    }
}
