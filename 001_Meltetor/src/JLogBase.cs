using System;
using UnityEngine;

/// <summary>
/// Static logger of the framework. Each line starts with the name of the class it comes from, and
/// the build log filter, when set, decides which lines are shown. Errors are always shown.
/// </summary>
public static class JLogBase
{
    private static JLogFilter _buildLogFilter;

    public static void SetBuildLogFilter(JLogFilter filter)
    {
        _buildLogFilter = filter;
    }

    public static void Log(string message, Type source)
    {
        string line = Format(message, source);
        string color;
        if (_buildLogFilter == null || _buildLogFilter.Filter(line, out color))
        {
            Debug.Log(line);
        }
    }

    public static void LogError(string message, Type source)
    {
        Debug.LogError(Format(message, source));
    }

    public static string Format(string message, Type source)
    {
        return "[" + source.Name + "] " + message;
    }
}
