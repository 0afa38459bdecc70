// Stand-in for DG.Tweening.DOTween (DOTween, by Demigiant), written for this project: the global
// setting the game sets, the generic To tweens and Sequence().
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>New tweens run on unscaled time (as SetUpdate(true)).</summary>
        public static bool defaultTimeScaleIndependent;

        static DOTween()
        {
            ResetSettings();
            TweenManager.Init();
        }

        internal static void ResetSettings()
        {
            defaultTimeScaleIndependent = false;
        }

        // ---- tweens of any value ----

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new ValueTweener<float>(getter, setter, endValue, duration, ValueOps.Float);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new ValueTweener<int>(getter, setter, endValue, duration, ValueOps.Int);
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(getter, setter, endValue, duration, ValueOps.Vector3);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }
    }
}
