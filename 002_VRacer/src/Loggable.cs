/*
 * Base class giving subclasses Log, LogWarning and LogError, which prefix the message with the
 * runtime type name in green rich text. Output appears only when both the shared static switch and
 * the per-instance flag are on, and the instance flag starts false, so nothing logs until
 * SetLog(true).
 */
using UnityEngine;

public class Loggable
{
    protected static bool enableLog = true;
    private bool _log;

    public void SetLog(bool state)
    {
        _log = state;
    }

    string LogWithClass(string message)
    {
        return "<Color=Green>[" + GetType() + "]</Color> " + message;
    }

    protected void Log(string message)
    {
        if (enableLog && _log)
        {
            Debug.Log(LogWithClass(message));
        }
    }

    protected void LogWarning(string message)
    {
        if (enableLog && _log)
        {
            Debug.LogWarning(LogWithClass(message));
        }
    }

    protected void LogError(string message)
    {
        if (enableLog && _log)
        {
            Debug.LogError(LogWithClass(message));
        }
    }
}
