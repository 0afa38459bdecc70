// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: how each
// tweened value type is interpolated, offset (relative tweens) and measured (speed-based tweens).
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal abstract class ValueOps<T>
    {
        /// <summary>a + (b - a) * t, not clamped (eases may overshoot).</summary>
        internal abstract T Lerp(T a, T b, float t);

        internal abstract T Add(T a, T b);

        internal abstract float Distance(T a, T b);

        internal virtual T Snap(T v) { return v; }
    }

    internal static class ValueOps
    {
        internal static readonly ValueOps<float> Float = new FloatOps();
        internal static readonly ValueOps<double> Double = new DoubleOps();
        internal static readonly ValueOps<int> Int = new IntOps();
        internal static readonly ValueOps<Vector2> Vector2 = new Vector2Ops();
        internal static readonly ValueOps<Vector3> Vector3 = new Vector3Ops();
        internal static readonly ValueOps<Vector4> Vector4 = new Vector4Ops();
        internal static readonly ValueOps<Color> Color = new ColorOps();
        internal static readonly ValueOps<Quaternion> Quaternion = new QuaternionOps();

        private sealed class FloatOps : ValueOps<float>
        {
            internal override float Lerp(float a, float b, float t) { return a + (b - a) * t; }
            internal override float Add(float a, float b) { return a + b; }
            internal override float Distance(float a, float b) { return Math.Abs(b - a); }
            internal override float Snap(float v) { return (float)Math.Round(v); }
        }

        private sealed class DoubleOps : ValueOps<double>
        {
            internal override double Lerp(double a, double b, float t) { return a + (b - a) * t; }
            internal override double Add(double a, double b) { return a + b; }
            internal override float Distance(double a, double b) { return (float)Math.Abs(b - a); }
            internal override double Snap(double v) { return Math.Round(v); }
        }

        private sealed class IntOps : ValueOps<int>
        {
            internal override int Lerp(int a, int b, float t) { return (int)Math.Round(a + (double)(b - a) * t); }
            internal override int Add(int a, int b) { return a + b; }
            internal override float Distance(int a, int b) { return Math.Abs(b - a); }
        }

        private sealed class Vector2Ops : ValueOps<Vector2>
        {
            internal override Vector2 Lerp(Vector2 a, Vector2 b, float t) { return UnityEngine.Vector2.LerpUnclamped(a, b, t); }
            internal override Vector2 Add(Vector2 a, Vector2 b) { return a + b; }
            internal override float Distance(Vector2 a, Vector2 b) { return UnityEngine.Vector2.Distance(a, b); }
            internal override Vector2 Snap(Vector2 v) { return new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)); }
        }

        private sealed class Vector3Ops : ValueOps<Vector3>
        {
            internal override Vector3 Lerp(Vector3 a, Vector3 b, float t) { return UnityEngine.Vector3.LerpUnclamped(a, b, t); }
            internal override Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
            internal override float Distance(Vector3 a, Vector3 b) { return UnityEngine.Vector3.Distance(a, b); }
            internal override Vector3 Snap(Vector3 v) { return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)); }
        }

        private sealed class Vector4Ops : ValueOps<Vector4>
        {
            internal override Vector4 Lerp(Vector4 a, Vector4 b, float t)
            {
                return new Vector4(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            }
            internal override Vector4 Add(Vector4 a, Vector4 b) { return new Vector4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w); }
            internal override float Distance(Vector4 a, Vector4 b) { return UnityEngine.Vector4.Distance(a, b); }
            internal override Vector4 Snap(Vector4 v) { return new Vector4((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z), (float)Math.Round(v.w)); }
        }

        private sealed class ColorOps : ValueOps<Color>
        {
            internal override Color Lerp(Color a, Color b, float t) { return UnityEngine.Color.LerpUnclamped(a, b, t); }
            internal override Color Add(Color a, Color b) { return a + b; }
            internal override float Distance(Color a, Color b)
            {
                return UnityEngine.Vector4.Distance(new Vector4(a.r, a.g, a.b, a.a), new Vector4(b.r, b.g, b.b, b.a));
            }
        }

        private sealed class QuaternionOps : ValueOps<Quaternion>
        {
            internal override Quaternion Lerp(Quaternion a, Quaternion b, float t) { return UnityEngine.Quaternion.SlerpUnclamped(a, b, t); }
            internal override Quaternion Add(Quaternion a, Quaternion b) { return a * b; }
            internal override float Distance(Quaternion a, Quaternion b) { return UnityEngine.Quaternion.Angle(a, b); }
        }
    }
}
