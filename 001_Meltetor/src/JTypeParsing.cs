using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Converts Unity values to strings and back for saved data. Numbers are written with the
/// invariant culture in their shortest round-trip form and separated by ',', so parsing a written
/// string gives back the exact value. The strings contain no '|', which callers use to join fields.
/// </summary>
public static class JTypeParsing
{
    private const char Separator = ',';

    public static string ColorToString(Color c)
    {
        return Join(c.r, c.g, c.b, c.a);
    }

    /// <summary>
    /// Reads "r,g,b,a"; a missing alpha is 1. A null or empty string gives the default colour
    /// (transparent black).
    /// </summary>
    public static Color ParseColor(string s)
    {
        float[] v = Split(s);
        if (v.Length == 0)
        {
            return default(Color);
        }
        return new Color(At(v, 0), At(v, 1), At(v, 2), v.Length > 3 ? v[3] : 1f);
    }

    public static string Vector3ToString(Vector3 v)
    {
        return Join(v.x, v.y, v.z);
    }

    /// <summary>
    /// Reads "x,y,z"; missing components are 0, so "0" gives Vector3.zero.
    /// </summary>
    public static Vector3 ParseVector3(string s)
    {
        float[] v = Split(s);
        return new Vector3(At(v, 0), At(v, 1), At(v, 2));
    }

    public static string QuaternionToString(Quaternion q)
    {
        return Join(q.x, q.y, q.z, q.w);
    }

    /// <summary>
    /// Reads "x,y,z,w"; anything with fewer than four numbers gives the identity rotation.
    /// </summary>
    public static Quaternion ParseQuaternion(string s)
    {
        float[] v = Split(s);
        if (v.Length < 4)
        {
            return Quaternion.identity;
        }
        return new Quaternion(v[0], v[1], v[2], v[3]);
    }

    /// <summary>
    /// The 16 elements in the matrix's index order (column by column).
    /// </summary>
    public static string Matrix4x4ToString(Matrix4x4 m)
    {
        float[] v = new float[16];
        for (int i = 0; i < 16; i++)
        {
            v[i] = m[i];
        }
        return Join(v);
    }

    /// <summary>
    /// Reads 16 numbers column by column; anything with fewer gives the identity matrix.
    /// </summary>
    public static Matrix4x4 ParseMatrix4x4(string s)
    {
        float[] v = Split(s);
        if (v.Length < 16)
        {
            return Matrix4x4.identity;
        }
        Matrix4x4 m = new Matrix4x4();
        for (int i = 0; i < 16; i++)
        {
            m[i] = v[i];
        }
        return m;
    }

    public static string BoolToString(bool b)
    {
        return b ? "True" : "False";
    }

    /// <summary>
    /// "true" in any case, "1" or any other non-zero number is true; everything else is false.
    /// </summary>
    public static bool ParseBool(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return false;
        }
        s = s.Trim();
        if (bool.TryParse(s, out bool b))
        {
            return b;
        }
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
        {
            return f != 0f;
        }
        return false;
    }

    private static string Join(params float[] values)
    {
        string[] parts = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            parts[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
        }
        return string.Join(Separator.ToString(), parts);
    }

    /// <summary>
    /// Also accepts the engine's own ToString forms, e.g. "RGBA(1.000, 0.000, 0.000, 1.000)" or
    /// "(0.0, 1.0, 0.0)": everything before the first '(' and the parentheses are ignored.
    /// </summary>
    private static float[] Split(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
        {
            return new float[0];
        }
        int open = s.IndexOf('(');
        if (open >= 0)
        {
            s = s.Substring(open + 1);
        }
        s = s.Replace(")", "");
        string[] parts = s.Split(new[] { Separator, ';' }, StringSplitOptions.RemoveEmptyEntries);
        float[] values = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            values[i] = float.Parse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        return values;
    }

    private static float At(float[] v, int index)
    {
        return index < v.Length ? v[index] : 0f;
    }
}
