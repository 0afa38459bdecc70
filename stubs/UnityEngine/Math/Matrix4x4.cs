// Stand-in for UnityEngine.Matrix4x4 (Unity engine), written for this project.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// 4x4 float matrix acting on column vectors (M * v). Field mRC is row R, column C; the fields
    /// are declared column by column, and the single index is row + column * 4.
    /// JSON holds only the sixteen mRC fields.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00;
        public float m10;
        public float m20;
        public float m30;

        public float m01;
        public float m11;
        public float m21;
        public float m31;

        public float m02;
        public float m12;
        public float m22;
        public float m32;

        public float m03;
        public float m13;
        public float m23;
        public float m33;

        /// <summary>Builds the matrix from its four columns.</summary>
        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
            m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
            m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
            m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
        }

        /// <summary>
        /// The two-index indexer is internal in this stub, whereas Unity declares it public. The
        /// same holds for zero, transpose, determinant, GetRow, MultiplyPoint, Scale, Transpose and
        /// Inverse below, so code outside this assembly cannot call any of them here.
        /// </summary>
        internal float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        /// <summary>Element at row (index % 4), column (index / 4).</summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00;
                    case 1: return m10;
                    case 2: return m20;
                    case 3: return m30;
                    case 4: return m01;
                    case 5: return m11;
                    case 6: return m21;
                    case 7: return m31;
                    case 8: return m02;
                    case 9: return m12;
                    case 10: return m22;
                    case 11: return m32;
                    case 12: return m03;
                    case 13: return m13;
                    case 14: return m23;
                    case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break;
                    case 1: m10 = value; break;
                    case 2: m20 = value; break;
                    case 3: m30 = value; break;
                    case 4: m01 = value; break;
                    case 5: m11 = value; break;
                    case 6: m21 = value; break;
                    case 7: m31 = value; break;
                    case 8: m02 = value; break;
                    case 9: m12 = value; break;
                    case 10: m22 = value; break;
                    case 11: m32 = value; break;
                    case 12: m03 = value; break;
                    case 13: m13 = value; break;
                    case 14: m23 = value; break;
                    case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        internal static Matrix4x4 zero
        {
            get { return new Matrix4x4(Vector4.zero, Vector4.zero, Vector4.zero, Vector4.zero); }
        }

        public static Matrix4x4 identity
        {
            get
            {
                return new Matrix4x4(
                    new Vector4(1f, 0f, 0f, 0f),
                    new Vector4(0f, 1f, 0f, 0f),
                    new Vector4(0f, 0f, 1f, 0f),
                    new Vector4(0f, 0f, 0f, 1f));
            }
        }

        internal Matrix4x4 transpose
        {
            get { return Transpose(this); }
        }

        /// <summary>The inverse, or the zero matrix when this one is singular.</summary>
        public Matrix4x4 inverse
        {
            get { return Inverse(this); }
        }

        internal float determinant
        {
            get { return (float)Determinant(ToDoubles(this)); }
        }

        /// <summary>
        /// Rotation part of a TRS matrix: the rotation whose forward and up follow the third and
        /// second columns.
        /// </summary>
        public Quaternion rotation
        {
            get
            {
                var forward = new Vector3(m02, m12, m22);
                var up = new Vector3(m01, m11, m21);
                return Quaternion.LookRotation(forward, up);
            }
        }

        /// <summary>
        /// Scale part of a TRS matrix: the diagonal of inverse(rotation) * (upper 3x3), so a negative
        /// scale on x (a mirror) comes back negative.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                Quaternion inv = Quaternion.Inverse(rotation);
                float sx = (inv * new Vector3(m00, m10, m20)).x;
                float sy = (inv * new Vector3(m01, m11, m21)).y;
                float sz = (inv * new Vector3(m02, m12, m22)).z;
                return new Vector3(sx, sy, sz);
            }
        }

        /// <summary>Translation part: the first three elements of the last column.</summary>
        public Vector3 GetPosition()
        {
            return new Vector3(m03, m13, m23);
        }

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m10, m20, m30);
                case 1: return new Vector4(m01, m11, m21, m31);
                case 2: return new Vector4(m02, m12, m22, m32);
                case 3: return new Vector4(m03, m13, m23, m33);
                default: throw new IndexOutOfRangeException("Invalid column index!");
            }
        }

        internal Vector4 GetRow(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m00, m01, m02, m03);
                case 1: return new Vector4(m10, m11, m12, m13);
                case 2: return new Vector4(m20, m21, m22, m23);
                case 3: return new Vector4(m30, m31, m32, m33);
                default: throw new IndexOutOfRangeException("Invalid row index!");
            }
        }

        public void SetColumn(int index, Vector4 column)
        {
            this[0, index] = column.x;
            this[1, index] = column.y;
            this[2, index] = column.z;
            this[3, index] = column.w;
        }

        /// <summary>Full projective transform of a point: M * (p, 1), divided by the resulting w.</summary>
        internal Vector3 MultiplyPoint(Vector3 point)
        {
            float rx = m00 * point.x + m01 * point.y + m02 * point.z + m03;
            float ry = m10 * point.x + m11 * point.y + m12 * point.z + m13;
            float rz = m20 * point.x + m21 * point.y + m22 * point.z + m23;
            float rw = m30 * point.x + m31 * point.y + m32 * point.z + m33;
            float inv = 1f / rw;
            return new Vector3(rx * inv, ry * inv, rz * inv);
        }

        /// <summary>Affine transform of a point: the bottom row is ignored.</summary>
        public Vector3 MultiplyPoint3x4(Vector3 point)
        {
            return new Vector3(
                m00 * point.x + m01 * point.y + m02 * point.z + m03,
                m10 * point.x + m11 * point.y + m12 * point.z + m13,
                m20 * point.x + m21 * point.y + m22 * point.z + m23);
        }

        /// <summary>Transforms a direction: only the upper-left 3x3 part is used.</summary>
        public Vector3 MultiplyVector(Vector3 vector)
        {
            return new Vector3(
                m00 * vector.x + m01 * vector.y + m02 * vector.z,
                m10 * vector.x + m11 * vector.y + m12 * vector.z,
                m20 * vector.x + m21 * vector.y + m22 * vector.z);
        }

        /// <summary>Translation * Rotation * Scale.</summary>
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 xAxis = q * new Vector3(s.x, 0f, 0f);
            Vector3 yAxis = q * new Vector3(0f, s.y, 0f);
            Vector3 zAxis = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4(
                new Vector4(xAxis.x, xAxis.y, xAxis.z, 0f),
                new Vector4(yAxis.x, yAxis.y, yAxis.z, 0f),
                new Vector4(zAxis.x, zAxis.y, zAxis.z, 0f),
                new Vector4(pos.x, pos.y, pos.z, 1f));
        }

        internal static Matrix4x4 Scale(Vector3 vector)
        {
            Matrix4x4 m = identity;
            m.m00 = vector.x;
            m.m11 = vector.y;
            m.m22 = vector.z;
            return m;
        }

        internal static Matrix4x4 Transpose(Matrix4x4 m)
        {
            return new Matrix4x4(m.GetRow(0), m.GetRow(1), m.GetRow(2), m.GetRow(3));
        }

        /// <summary>The inverse, or the zero matrix when m is singular.</summary>
        internal static Matrix4x4 Inverse(Matrix4x4 m)
        {
            // Gauss-Jordan elimination with partial pivoting, in double precision.
            double[,] a = ToDoubles(m);
            double[,] inv = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                inv[i, i] = 1.0;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                double best = Math.Abs(a[col, col]);
                for (int row = col + 1; row < 4; row++)
                {
                    double v = Math.Abs(a[row, col]);
                    if (v > best)
                    {
                        best = v;
                        pivot = row;
                    }
                }
                if (best < 1e-30)
                {
                    return zero;
                }
                if (pivot != col)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        double t = a[col, k];
                        a[col, k] = a[pivot, k];
                        a[pivot, k] = t;
                        t = inv[col, k];
                        inv[col, k] = inv[pivot, k];
                        inv[pivot, k] = t;
                    }
                }
                double scale = 1.0 / a[col, col];
                for (int k = 0; k < 4; k++)
                {
                    a[col, k] *= scale;
                    inv[col, k] *= scale;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double factor = a[row, col];
                    if (factor == 0.0)
                    {
                        continue;
                    }
                    for (int k = 0; k < 4; k++)
                    {
                        a[row, k] -= factor * a[col, k];
                        inv[row, k] -= factor * inv[col, k];
                    }
                }
            }
            Matrix4x4 result = zero;
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    result[r, c] = (float)inv[r, c];
                }
            }
            return result;
        }

        private static double[,] ToDoubles(Matrix4x4 m)
        {
            var a = new double[4, 4];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    a[r, c] = m[r, c];
                }
            }
            return a;
        }

        private static double Determinant(double[,] a)
        {
            // Laplace expansion along the first row using 2x2 minors of the lower rows.
            double s0 = a[2, 0] * a[3, 1] - a[2, 1] * a[3, 0];
            double s1 = a[2, 0] * a[3, 2] - a[2, 2] * a[3, 0];
            double s2 = a[2, 0] * a[3, 3] - a[2, 3] * a[3, 0];
            double s3 = a[2, 1] * a[3, 2] - a[2, 2] * a[3, 1];
            double s4 = a[2, 1] * a[3, 3] - a[2, 3] * a[3, 1];
            double s5 = a[2, 2] * a[3, 3] - a[2, 3] * a[3, 2];

            double c0 = a[1, 1] * s5 - a[1, 2] * s4 + a[1, 3] * s3;
            double c1 = a[1, 0] * s5 - a[1, 2] * s2 + a[1, 3] * s1;
            double c2 = a[1, 0] * s4 - a[1, 1] * s2 + a[1, 3] * s0;
            double c3 = a[1, 0] * s3 - a[1, 1] * s1 + a[1, 2] * s0;

            return a[0, 0] * c0 - a[0, 1] * c1 + a[0, 2] * c2 - a[0, 3] * c3;
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 r;
            r.m00 = lhs.m00 * rhs.m00 + lhs.m01 * rhs.m10 + lhs.m02 * rhs.m20 + lhs.m03 * rhs.m30;
            r.m10 = lhs.m10 * rhs.m00 + lhs.m11 * rhs.m10 + lhs.m12 * rhs.m20 + lhs.m13 * rhs.m30;
            r.m20 = lhs.m20 * rhs.m00 + lhs.m21 * rhs.m10 + lhs.m22 * rhs.m20 + lhs.m23 * rhs.m30;
            r.m30 = lhs.m30 * rhs.m00 + lhs.m31 * rhs.m10 + lhs.m32 * rhs.m20 + lhs.m33 * rhs.m30;
            r.m01 = lhs.m00 * rhs.m01 + lhs.m01 * rhs.m11 + lhs.m02 * rhs.m21 + lhs.m03 * rhs.m31;
            r.m11 = lhs.m10 * rhs.m01 + lhs.m11 * rhs.m11 + lhs.m12 * rhs.m21 + lhs.m13 * rhs.m31;
            r.m21 = lhs.m20 * rhs.m01 + lhs.m21 * rhs.m11 + lhs.m22 * rhs.m21 + lhs.m23 * rhs.m31;
            r.m31 = lhs.m30 * rhs.m01 + lhs.m31 * rhs.m11 + lhs.m32 * rhs.m21 + lhs.m33 * rhs.m31;
            r.m02 = lhs.m00 * rhs.m02 + lhs.m01 * rhs.m12 + lhs.m02 * rhs.m22 + lhs.m03 * rhs.m32;
            r.m12 = lhs.m10 * rhs.m02 + lhs.m11 * rhs.m12 + lhs.m12 * rhs.m22 + lhs.m13 * rhs.m32;
            r.m22 = lhs.m20 * rhs.m02 + lhs.m21 * rhs.m12 + lhs.m22 * rhs.m22 + lhs.m23 * rhs.m32;
            r.m32 = lhs.m30 * rhs.m02 + lhs.m31 * rhs.m12 + lhs.m32 * rhs.m22 + lhs.m33 * rhs.m32;
            r.m03 = lhs.m00 * rhs.m03 + lhs.m01 * rhs.m13 + lhs.m02 * rhs.m23 + lhs.m03 * rhs.m33;
            r.m13 = lhs.m10 * rhs.m03 + lhs.m11 * rhs.m13 + lhs.m12 * rhs.m23 + lhs.m13 * rhs.m33;
            r.m23 = lhs.m20 * rhs.m03 + lhs.m21 * rhs.m13 + lhs.m22 * rhs.m23 + lhs.m23 * rhs.m33;
            r.m33 = lhs.m30 * rhs.m03 + lhs.m31 * rhs.m13 + lhs.m32 * rhs.m23 + lhs.m33 * rhs.m33;
            return r;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 vector)
        {
            return new Vector4(
                lhs.m00 * vector.x + lhs.m01 * vector.y + lhs.m02 * vector.z + lhs.m03 * vector.w,
                lhs.m10 * vector.x + lhs.m11 * vector.y + lhs.m12 * vector.z + lhs.m13 * vector.w,
                lhs.m20 * vector.x + lhs.m21 * vector.y + lhs.m22 * vector.z + lhs.m23 * vector.w,
                lhs.m30 * vector.x + lhs.m31 * vector.y + lhs.m32 * vector.z + lhs.m33 * vector.w);
        }

        public override bool Equals(object other)
        {
            return other is Matrix4x4 m && Equals(m);
        }

        /// <summary>Exact element equality (unlike ==, which has a tolerance).</summary>
        public bool Equals(Matrix4x4 other)
        {
            // This stub declares no == or != operator for Matrix4x4, unlike Unity, whose ==
            // compares the four columns with Vector4's tolerant ==. Here only this exact
            // column-by-column Equals exists, so a comparison written with == does not compile
            // against the stub.
            return GetColumn(0).Equals(other.GetColumn(0))
                && GetColumn(1).Equals(other.GetColumn(1))
                && GetColumn(2).Equals(other.GetColumn(2))
                && GetColumn(3).Equals(other.GetColumn(3));
        }

        public override int GetHashCode()
        {
            // HashCode.Combine mixes in a seed that is random per process, so these hash codes
            // change from one run to the next. Unity instead XORs the four column hash codes with
            // fixed shifts and gives the same value in every run.
            return HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        /// <summary>Four lines, one per row, elements separated by tabs and formatted as F5 by default.</summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "F5";
            }
            if (formatProvider == null)
            {
                formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            }
            var sb = new System.Text.StringBuilder();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    sb.Append(this[r, c].ToString(format, formatProvider));
                    sb.Append(c < 3 ? "\t" : "\n");
                }
            }
            return sb.ToString();
        }
    }
}
