// Part of the stand-in for DOTween (DG.Tweening, by Demigiant), written for this project: how each
// tweened value type is interpolated and snapped.
using System;
using UnityEngine;

namespace DG.Tweening
{
    internal abstract class ValueOps<T>
    {
        /// <summary>a + (b - a) * t.</summary>
        internal abstract T Lerp(T a, T b, float t);

        internal virtual T Snap(T v) { return v; }
    }

    internal static class ValueOps
    {
        internal static readonly ValueOps<float> Float = new FloatOps();
        internal static readonly ValueOps<int> Int = new IntOps();
        internal static readonly ValueOps<Vector3> Vector3 = new Vector3Ops();
        internal static readonly ValueOps<Color> Color = new ColorOps();
        internal static readonly ValueOps<Quaternion> Quaternion = new QuaternionOps();

        private sealed class FloatOps : ValueOps<float>
        {
            internal override float Lerp(float a, float b, float t) { return a + (b - a) * t; }
            internal override float Snap(float v) { return (float)Math.Round(v); }
        }

        private sealed class IntOps : ValueOps<int>
        {
            internal override int Lerp(int a, int b, float t) { return (int)Math.Round(a + (double)(b - a) * t); }
        }

        private sealed class Vector3Ops : ValueOps<Vector3>
        {
            internal override Vector3 Lerp(Vector3 a, Vector3 b, float t) { return UnityEngine.Vector3.LerpUnclamped(a, b, t); }
            internal override Vector3 Snap(Vector3 v) { return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)); }
        }

        private sealed class ColorOps : ValueOps<Color>
        {
            internal override Color Lerp(Color a, Color b, float t) { return UnityEngine.Color.LerpUnclamped(a, b, t); }
        }

        private sealed class QuaternionOps : ValueOps<Quaternion>
        {
            internal override Quaternion Lerp(Quaternion a, Quaternion b, float t) { return UnityEngine.Quaternion.SlerpUnclamped(a, b, t); }
        }
    }
}
