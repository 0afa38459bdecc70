using UnityEngine;

/// <summary>
/// A scene object that is reached through its type: X.Instance finds the one in the scene, even
/// before its Awake ran, and never creates one.
/// </summary>
public abstract class JMonoSingleton<T> : JMonoBehaviour where T : JMonoSingleton<T>
{
    private static T _instance;

    /// <summary>
    /// When set, the instance stays reachable while its object is deactivated, where the scene
    /// search would no longer find it.
    /// </summary>
    protected bool _keepInstanceAliveWhenDeactivated;

    protected bool keepAliveWhenDeactivated
    {
        get { return _keepInstanceAliveWhenDeactivated; }
        set { _keepInstanceAliveWhenDeactivated = value; }
    }

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    public static bool Exists
    {
        get { return Instance != null; }
    }

    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = (T)this;
        }
    }

    protected virtual void OnDisable()
    {
        if (!_keepInstanceAliveWhenDeactivated && _instance == this)
        {
            _instance = null;
        }
    }
}
