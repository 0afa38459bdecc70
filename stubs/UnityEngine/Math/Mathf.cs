// Stand-in for UnityEngine.Mathf (Unity engine), written for this project.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Float maths helpers with Unity's documented semantics.
    /// </summary>
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        /// <summary>Smallest positive float (denormal), as Unity reports on desktop platforms.</summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) { return MathF.Sin(f); }
        public static float Cos(float f) { return MathF.Cos(f); }
        public static float Tan(float f) { return MathF.Tan(f); }
        public static float Asin(float f) { return MathF.Asin(f); }
        public static float Acos(float f) { return MathF.Acos(f); }
        public static float Atan(float f) { return MathF.Atan(f); }
        public static float Atan2(float y, float x) { return MathF.Atan2(y, x); }
        public static float Sqrt(float f) { return MathF.Sqrt(f); }
        public static float Pow(float f, float p) { return MathF.Pow(f, p); }
        public static float Exp(float power) { return MathF.Exp(power); }
        public static float Log(float f) { return MathF.Log(f); }
        public static float Log(float f, float p) { return MathF.Log(f, p); }
        public static float Log10(float f) { return MathF.Log10(f); }

        public static float Abs(float f) { return MathF.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }

        public static float Min(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }
            float result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static int Min(params int[] values)
        {
            if (values.Length == 0)
            {
                return 0;
            }
            int result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] < result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        public static float Max(params float[] values)
        {
            if (values.Length == 0)
            {
                return 0f;
            }
            float result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static int Max(params int[] values)
        {
            if (values.Length == 0)
            {
                return 0;
            }
            int result = values[0];
            for (int i = 1; i < values.Length; i++)
            {
                if (values[i] > result)
                {
                    result = values[i];
                }
            }
            return result;
        }

        public static float Floor(float f) { return MathF.Floor(f); }
        public static float Ceil(float f) { return MathF.Ceiling(f); }

        /// <summary>Rounds half to even (2.5 gives 2, 3.5 gives 4), as Unity does.</summary>
        public static float Round(float f) { return MathF.Round(f, MidpointRounding.ToEven); }

        public static int FloorToInt(float f) { return ToInt(MathF.Floor(f)); }
        public static int CeilToInt(float f) { return ToInt(MathF.Ceiling(f)); }

        /// <summary>Rounds half to even (2.5 gives 2, 3.5 gives 4), as Unity does.</summary>
        public static int RoundToInt(float f) { return ToInt(MathF.Round(f, MidpointRounding.ToEven)); }

        /// <summary>1 for zero and positive values, -1 for negative ones.</summary>
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            return value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                value = min;
            }
            else if (value > max)
            {
                value = max;
            }
            return value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            if (value > 1f)
            {
                return 1f;
            }
            return value;
        }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }

        public static float LerpAngle(float a, float b, float t)
        {
            return a + DeltaAngle(a, b) * Clamp01(t);
        }

        public static float InverseLerp(float a, float b, float value)
        {
            if (a == b)
            {
                return 0f;
            }
            return Clamp01((value - a) / (b - a));
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + Sign(target - current) * maxDelta;
        }

        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            float delta = DeltaAngle(current, target);
            if (-maxDelta < delta && delta < maxDelta)
            {
                return target;
            }
            return MoveTowards(current, current + delta, maxDelta);
        }

        /// <summary>Hermite (3t^2 - 2t^3) interpolation between from and to, t clamped to [0, 1].</summary>
        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = t * t * (3f - 2f * t);
            return from + (to - from) * t;
        }

        public static bool Approximately(float a, float b)
        {
            float tolerance = Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);
            return Abs(b - a) < tolerance;
        }

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
        }

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed)
        {
            return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
        }

        /// <summary>
        /// Critically damped spring towards target, reaching it in roughly smoothTime
        /// seconds and moving at most maxSpeed per second, over deltaTime seconds.
        /// </summary>
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            smoothTime = Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);

            float originalTarget = target;
            float change = current - target;
            float maxChange = maxSpeed * smoothTime;
            change = Clamp(change, -maxChange, maxChange);
            target = current - change;

            float temp = (currentVelocity + omega * change) * deltaTime;
            currentVelocity = (currentVelocity - omega * temp) * decay;
            float result = target + (change + temp) * decay;

            // Never overshoot the original target.
            if ((originalTarget - current > 0f) == (result > originalTarget))
            {
                result = originalTarget;
                currentVelocity = deltaTime > 0f ? (result - originalTarget) / deltaTime : 0f;
            }
            return result;
        }

        /// <summary>Wraps t into [0, length).</summary>
        public static float Repeat(float t, float length)
        {
            return Clamp(t - Floor(t / length) * length, 0f, length);
        }

        /// <summary>Moves t back and forth between 0 and length.</summary>
        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - Abs(t - length);
        }

        /// <summary>Shortest signed difference in degrees from current to target, in [-180, 180].</summary>
        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            if (delta > 180f)
            {
                delta -= 360f;
            }
            return delta;
        }

        /// <summary>Deterministic smooth 2D gradient noise, in [0, 1].</summary>
        public static float PerlinNoise(float x, float y)
        {
            return PerlinNoiseGenerator.Sample(x, y);
        }

        /// <summary>
        /// Float to int as Unity's Mono/IL2CPP runtimes do on x86/x64: NaN and out-of-range values
        /// give int.MinValue (plain .NET saturates instead).
        /// </summary>
        private static int ToInt(float f)
        {
            if (f >= -2147483648f && f < 2147483648f)
            {
                return (int)f;
            }
            return int.MinValue;
        }

        private static class PerlinNoiseGenerator
        {
            private static readonly int[] Permutation = BuildPermutation();

            private static int[] BuildPermutation()
            {
                // Fixed-seed shuffle, so the noise is the same on every run.
                var random = new System.Random(20240611);
                var table = new int[256];
                for (int i = 0; i < 256; i++)
                {
                    table[i] = i;
                }
                for (int i = 255; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    int tmp = table[i];
                    table[i] = table[j];
                    table[j] = tmp;
                }
                var doubled = new int[512];
                for (int i = 0; i < 512; i++)
                {
                    doubled[i] = table[i & 255];
                }
                return doubled;
            }

            private static float Fade(float t)
            {
                return t * t * t * (t * (t * 6f - 15f) + 10f);
            }

            private static float Gradient(int hash, float x, float y)
            {
                switch (hash & 7)
                {
                    case 0: return x + y;
                    case 1: return x - y;
                    case 2: return -x + y;
                    case 3: return -x - y;
                    case 4: return x;
                    case 5: return -x;
                    case 6: return y;
                    default: return -y;
                }
            }

            public static float Sample(float x, float y)
            {
                if (float.IsNaN(x) || float.IsNaN(y) || float.IsInfinity(x) || float.IsInfinity(y))
                {
                    return 0.5f;
                }
                float fx = MathF.Floor(x);
                float fy = MathF.Floor(y);
                int xi = (int)((long)fx & 255);
                int yi = (int)((long)fy & 255);
                float xf = x - fx;
                float yf = y - fy;
                float u = Fade(xf);
                float v = Fade(yf);

                int aa = Permutation[Permutation[xi] + yi];
                int ab = Permutation[Permutation[xi] + yi + 1];
                int ba = Permutation[Permutation[xi + 1] + yi];
                int bb = Permutation[Permutation[xi + 1] + yi + 1];

                float x1 = LerpUnclamped(Gradient(aa, xf, yf), Gradient(ba, xf - 1f, yf), u);
                float x2 = LerpUnclamped(Gradient(ab, xf, yf - 1f), Gradient(bb, xf - 1f, yf - 1f), u);
                float n = LerpUnclamped(x1, x2, v);
                // The gradients above keep n within [-1, 1].
                return Clamp01(0.5f + 0.5f * n);
            }
        }
    }
}
