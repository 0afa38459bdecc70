// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: the tweener
// of one value type (DOTween's TweenerCore with its plugin).
using System;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> m_Getter;
        private readonly DOSetter<T> m_Setter;
        private readonly ValueOps<T> m_Ops;
        private readonly T m_EndArg;
        private T m_Start;
        private T m_End;

        /// <summary>Rounds the written values to whole numbers.</summary>
        internal bool snapping;

        /// <summary>Computes the end value from the start value and the given end (e.g. the shortest
        /// rotation).</summary>
        internal Func<T, T, T> endAdjust;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, ValueOps<T> ops)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_EndArg = endValue;
            m_Ops = ops;
            this.duration = Math.Max(0f, duration);
        }

        internal override bool Startup()
        {
            if (TargetDestroyed) return false;
            m_Start = m_Getter();
            if (endAdjust != null) m_End = endAdjust(m_Start, m_EndArg);
            else m_End = m_EndArg;
            return true;
        }

        internal override void ApplyLoop(int loopIndex, double fromPosition, double toPosition, bool fromInclusive, bool internalCallbacks)
        {
            double p = toPosition;
            T a = m_Start;
            T b = m_End;
            float t = duration <= 0f ? 1f : (float)(p / duration);
            T value;
            if (t <= 0f) value = a;
            else if (t >= 1f) value = b;
            else value = m_Ops.Lerp(a, b, EaseManager.Evaluate(t));
            Write(value);
        }

        internal override void RewindValues()
        {
            Write(m_Start);
        }

        private void Write(T value)
        {
            if (TargetDestroyed) return;
            m_Setter(snapping ? m_Ops.Snap(value) : value);
        }
    }
}
