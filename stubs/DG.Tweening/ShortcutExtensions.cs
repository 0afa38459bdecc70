// Stand-in for DG.Tweening.ShortcutExtensions (DOTween, by Demigiant), written for this project: the
// Transform shortcuts (local move, local rotate, scale) and the kill by target. Each tween has the
// transform as its target.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Make<T>(Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValueOps<T> ops, bool snapping)
        {
            ValueTweener<T> t = new ValueTweener<T>(getter, setter, endValue, duration, ops);
            t.target = target;
            t.snapping = snapping;
            return t;
        }

        /// <summary>Kills the tweens that have target as their target, where they are.</summary>
        public static int DOKill(this Component target)
        {
            return TweenManager.Kill(target);
        }

        // ---- move ----

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, ValueOps.Vector3, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.y, x => { Vector3 p = target.localPosition; p.y = x; target.localPosition = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        // ---- rotate ----

        /// <summary>Euler-angle rotation the shortest way on each axis.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // mode is not read in this stub, which always turns each Euler axis the shortest way;
            // DOTween applies the RotateMode it is given.
            ValueTweener<Vector3> t = new ValueTweener<Vector3>(() => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration, ValueOps.Vector3);
            t.target = target;
            t.endAdjust = (start, end) => new Vector3(
                start.x + Mathf.DeltaAngle(start.x, end.x),
                start.y + Mathf.DeltaAngle(start.y, end.y),
                start.z + Mathf.DeltaAngle(start.z, end.z));
            return t;
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Make(target, () => target.localRotation, x => target.localRotation = x, endValue, duration, ValueOps.Quaternion, false);
        }

        // ---- scale ----

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, x => target.localScale = x, endValue, duration, ValueOps.Vector3, false);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }
    }
}
