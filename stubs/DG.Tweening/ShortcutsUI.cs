// Part of the stand-in for DOTween's module shortcuts (DG.Tweening, by Demigiant), written for this
// project: tweens of UI values. Each tween has the component as its target.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutsUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            ValueTweener<float> t = new ValueTweener<float>(() => target.alpha, x => target.alpha = x, endValue, duration, ValueOps.Float);
            t.target = target;
            return t;
        }
    }
}
