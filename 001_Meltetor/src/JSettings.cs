using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Sets a component's field from text, for settings written as lines of "Type field value".
/// </summary>
public static class JSettings
{
    private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Finds the instance field fieldName (public or not, declared on the component's class or a
    /// base class) and sets it to value parsed as the field's type: numbers in the invariant
    /// culture, bool, string, enum names or numbers (case ignored), and Vector3, Quaternion,
    /// Color and Matrix4x4 in JTypeParsing's form. Returns false, leaving the field unchanged,
    /// when there is no such field, its type is not one of these or the text does not parse.
    /// </summary>
    public static bool SetField(Component component, string fieldName, string value)
    {
        if (component == null || string.IsNullOrEmpty(fieldName))
        {
            return false;
        }

        FieldInfo field = FindField(component.GetType(), fieldName);
        if (field == null || field.IsInitOnly || field.IsLiteral)
        {
            return false;
        }

        object parsed;
        if (!TryParse(field.FieldType, value, out parsed))
        {
            return false;
        }
        field.SetValue(component, parsed);
        return true;
    }

    private static FieldInfo FindField(Type type, string fieldName)
    {
        // Private fields of base classes are only visible from their own type, so the hierarchy
        // is walked.
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(fieldName, FieldFlags | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field;
            }
        }
        return null;
    }

    private static bool TryParse(Type type, string text, out object result)
    {
        result = null;
        if (type == typeof(string))
        {
            result = text;
            return true;
        }
        if (text == null)
        {
            return false;
        }
        text = text.Trim();
        CultureInfo inv = CultureInfo.InvariantCulture;
        try
        {
            if (type == typeof(bool))
            {
                if (bool.TryParse(text, out bool b))
                {
                    result = b;
                    return true;
                }
                if (int.TryParse(text, NumberStyles.Integer, inv, out int i))
                {
                    result = i != 0;
                    return true;
                }
                return false;
            }
            if (type.IsEnum)
            {
                result = Enum.Parse(type, text, true);
                return true;
            }
            if (type == typeof(Vector3))
            {
                result = JTypeParsing.ParseVector3(text);
                return true;
            }
            if (type == typeof(Quaternion))
            {
                result = JTypeParsing.ParseQuaternion(text);
                return true;
            }
            if (type == typeof(Color))
            {
                result = JTypeParsing.ParseColor(text);
                return true;
            }
            if (type == typeof(Matrix4x4))
            {
                result = JTypeParsing.ParseMatrix4x4(text);
                return true;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                result = Convert.ChangeType(text, type, inv);
                return true;
            }
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        catch (ArgumentException)
        {
        }
        result = null;
        return false;
    }
}
