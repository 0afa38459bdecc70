// Stand-in for UnityEngine.Random (Unity engine), written for this project.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Static pseudo-random source, backed by a System.Random. It starts from an arbitrary seed,
    /// as Unity does. Calls are thread-safe.
    /// </summary>
    public static class Random
    {
        private const int ValueSteps = 1 << 24;

        private static readonly object Gate = new object();
        private static System.Random _generator = new System.Random();

        /// <summary>Uniform float in [0, 1], both ends included.</summary>
        public static float value
        {
            get
            {
                lock (Gate)
                {
                    return _generator.Next(ValueSteps + 1) / (float)ValueSteps;
                }
            }
        }

        /// <summary>
        /// Uniform int with minInclusive included and maxExclusive excluded. When max is below min
        /// the result lies in (max, min]; when they are equal the result is min.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            long span = Math.Abs((long)maxExclusive - minInclusive);
            long offset;
            lock (Gate)
            {
                offset = _generator.NextInt64(span);
            }
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + offset);
            }
            return (int)(minInclusive - offset);
        }

        /// <summary>Uniform float between min and max, both ends included.</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        /// <summary>Uniform point inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 direction = onUnitSphere;
                float radius = MathF.Cbrt(value);
                return direction * radius;
            }
        }

        /// <summary>Uniform point on the sphere of radius 1.</summary>
        internal static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * MathF.PI);
                float r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
            }
        }

        /// <summary>Uniform point inside the circle of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * MathF.PI);
                float radius = MathF.Sqrt(value);
                return new Vector2(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
            }
        }
    }
}
