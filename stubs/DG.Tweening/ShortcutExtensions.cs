// Stand-in for DG.Tweening.ShortcutExtensions (DOTween, by Demigiant), written for this project: the
// Transform shortcuts (move, rotate, scale) and DOKill. Each tween has the transform as its target.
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

        // ---- move ----

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position, x => target.position = x, endValue, duration, ValueOps.Vector3, snapping);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.y, x => { Vector3 p = target.position; p.y = x; target.position = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.z, x => { Vector3 p = target.position; p.z = x; target.position = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, ValueOps.Vector3, snapping);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.y, x => { Vector3 p = target.localPosition; p.y = x; target.localPosition = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.z, x => { Vector3 p = target.localPosition; p.z = x; target.localPosition = p; }, endValue, duration, ValueOps.Float, snapping);
        }

        // ---- rotate ----

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Make(target, () => target.rotation, x => target.rotation = x, endValue, duration, ValueOps.Quaternion, false);
        }

        public static Tweener DOLocalRotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return Make(target, () => target.localRotation, x => target.localRotation = x, endValue, duration, ValueOps.Quaternion, false);
        }

        /// <summary>Euler-angle rotation. Fast goes the shortest way on each axis; FastBeyond360
        /// interpolates the angles as given; the Add modes turn by endValue from the rotation at start.</summary>
        private static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
            {
                Quaternion baseRotation = Quaternion.identity;
                bool world = mode == RotateMode.WorldAxisAdd;
                DOSetter<Vector3> addSetter = v =>
                {
                    Quaternion r = world ? Quaternion.Euler(v) * baseRotation : baseRotation * Quaternion.Euler(v);
                    if (local) target.localRotation = r;
                    else target.rotation = r;
                };
                ValueTweener<Vector3> add = new ValueTweener<Vector3>(() => Vector3.zero, addSetter, endValue, duration, ValueOps.Vector3);
                add.target = target;
                add.beforeStartup = () => baseRotation = local ? target.localRotation : target.rotation;
                return add;
            }
            DOGetter<Vector3> getter = () => local ? target.localEulerAngles : target.eulerAngles;
            DOSetter<Vector3> setter = v =>
            {
                if (local) target.localRotation = Quaternion.Euler(v);
                else target.rotation = Quaternion.Euler(v);
            };
            ValueTweener<Vector3> t = new ValueTweener<Vector3>(getter, setter, endValue, duration, ValueOps.Vector3);
            t.target = target;
            if (mode == RotateMode.Fast)
            {
                t.endAdjust = (start, end) => new Vector3(
                    start.x + Mathf.DeltaAngle(start.x, end.x),
                    start.y + Mathf.DeltaAngle(start.y, end.y),
                    start.z + Mathf.DeltaAngle(start.z, end.z));
            }
            return t;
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

        // ---- by target ----

        /// <summary>Kills the tweens whose target is this component (complete: sends them to their end first).
        /// Returns how many were killed.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return DOTween.Complete(target, withCallbacks);
        }
    }
}
