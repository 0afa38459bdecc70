// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: the easing
// functions (the usual Penner curves), mapping a normalized time 0..1 to an eased 0..1.
using System;

namespace DG.Tweening.Core.Easing
{
    internal static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2.0);
        private const float TwoPi = (float)(Math.PI * 2.0);

        /// <summary>Eased value of t (0..1). 0 and 1 map exactly to 0 and 1.</summary>
        internal static float Evaluate(Ease ease, float t, float overshootOrAmplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    {
                        float u = t - 1f;
                        return u * u * u + 1f;
                    }
                case Ease.InOutCubic:
                    {
                        if (t < 0.5f) return 4f * t * t * t;
                        float u = 2f * t - 2f;
                        return 0.5f * u * u * u + 1f;
                    }
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.OutQuart:
                    {
                        float u = t - 1f;
                        return 1f - u * u * u * u;
                    }
                case Ease.InOutQuart:
                    {
                        if (t < 0.5f) return 8f * t * t * t * t;
                        float u = t - 1f;
                        return 1f - 8f * u * u * u * u;
                    }
                case Ease.InQuint:
                    return t * t * t * t * t;
                case Ease.OutQuint:
                    {
                        float u = t - 1f;
                        return u * u * u * u * u + 1f;
                    }
                case Ease.InOutQuint:
                    {
                        if (t < 0.5f) return 16f * t * t * t * t * t;
                        float u = 2f * t - 2f;
                        return 0.5f * u * u * u * u * u + 1f;
                    }
                case Ease.InExpo:
                    return (float)Math.Pow(2.0, 10.0 * (t - 1f));
                case Ease.OutExpo:
                    return 1f - (float)Math.Pow(2.0, -10.0 * t);
                case Ease.InOutExpo:
                    if (t < 0.5f) return 0.5f * (float)Math.Pow(2.0, 20.0 * t - 10.0);
                    return 1f - 0.5f * (float)Math.Pow(2.0, -20.0 * t + 10.0);
                case Ease.InCirc:
                    return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc:
                    {
                        float u = t - 1f;
                        return (float)Math.Sqrt(1f - u * u);
                    }
                case Ease.InOutCirc:
                    {
                        if (t < 0.5f) return 0.5f * (1f - (float)Math.Sqrt(1f - 4f * t * t));
                        float u = 2f * t - 2f;
                        return 0.5f * ((float)Math.Sqrt(1f - u * u) + 1f);
                    }
                case Ease.InElastic:
                    return 1f - OutElastic(1f - t, overshootOrAmplitude, period);
                case Ease.OutElastic:
                    return OutElastic(t, overshootOrAmplitude, period);
                case Ease.InOutElastic:
                    if (t < 0.5f) return 0.5f * (1f - OutElastic(1f - 2f * t, overshootOrAmplitude, period));
                    return 0.5f * OutElastic(2f * t - 1f, overshootOrAmplitude, period) + 0.5f;
                case Ease.InBack:
                    {
                        float s = overshootOrAmplitude;
                        return t * t * ((s + 1f) * t - s);
                    }
                case Ease.OutBack:
                    {
                        float s = overshootOrAmplitude;
                        float u = t - 1f;
                        return u * u * ((s + 1f) * u + s) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        float s = overshootOrAmplitude * 1.525f;
                        if (t < 0.5f)
                        {
                            float u = 2f * t;
                            return 0.5f * (u * u * ((s + 1f) * u - s));
                        }
                        float v = 2f * t - 2f;
                        return 0.5f * (v * v * ((s + 1f) * v + s) + 2f);
                    }
                case Ease.InBounce:
                    return 1f - OutBounce(1f - t);
                case Ease.OutBounce:
                    return OutBounce(t);
                case Ease.InOutBounce:
                    if (t < 0.5f) return 0.5f * (1f - OutBounce(1f - 2f * t));
                    return 0.5f * OutBounce(2f * t - 1f) + 0.5f;
                default:
                    // Unset: the default curve.
                    return -t * (t - 2f);
            }
        }

        /// <summary>A decaying sine that settles on 1; amplitude below 1 counts as 1, period 0 as 0.3.</summary>
        private static float OutElastic(float t, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float p = period > 0f ? period : 0.3f;
            float a = amplitude;
            float s;
            if (a < 1f)
            {
                a = 1f;
                s = p / 4f;
            }
            else
            {
                s = p / TwoPi * (float)Math.Asin(1f / a);
            }
            return a * (float)Math.Pow(2.0, -10.0 * t) * (float)Math.Sin((t - s) * TwoPi / p) + 1f;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
