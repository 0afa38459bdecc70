using UnityEngine;

/// <summary>
/// Base MonoBehaviour of the framework: logging helpers that tag each line with the class name.
/// It declares no engine message, so subclasses keep their own private Awake, Start and Update.
/// </summary>
public class JMonoBehaviour : MonoBehaviour
{
    public void JLog(string message)
    {
        JLogBase.Log(message, GetType());
    }

    public void JLogWarning(string message)
    {
        Debug.LogWarning(JLogBase.Format(message, GetType()));
    }

    public void JLogError(string message)
    {
        JLogBase.LogError(message, GetType());
    }
}
