// Part of the stand-in for DOTween's shortcuts (DG.Tweening, by Demigiant), written for this project:
// tweens of material values. Each tween has the material as its target.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutsMaterial
    {
        /// <summary>Tweens material.color.</summary>
        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            ValueTweener<Color> t = new ValueTweener<Color>(() => target.color, x => target.color = x, endValue, duration, ValueOps.Color);
            t.target = target;
            return t;
        }

        /// <summary>Tweens the float property of the material.</summary>
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            ValueTweener<float> t = new ValueTweener<float>(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, ValueOps.Float);
            t.target = target;
            return t;
        }
    }
}
