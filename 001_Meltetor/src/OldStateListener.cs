/// <summary>
/// Base class for all scripts or empty gameobjects that are going to register themsevles to the state manager and be notified of changes.
/// </summary>
public class OldStateListener : JMonoBehaviour, IOldStateListener
{
    /// <summary>
    /// "all" receives every enter and exit notification.
    /// </summary>
    public string state = "all";

    public virtual void Start()
    {
        // Registration happens in Start, so notifications sent before the first frame are missed.
        JLog("registering listener: " + this + " with state=" + ListeningToStates().Length + " / " + ListeningToStates()[0]);
        JMonoSingleton<OldStateManager>.Instance.AddListener(this);
    }

    public virtual void OnEnterState(string stateFullId)
    {
    }

    public virtual void OnExitState(string stateFullId)
    {
    }

    public virtual void OnEnterChildState(string stateFullId, string childId)
    {
    }

    public virtual void OnExitChildState(string stateFullId, string childId)
    {
    }

    public string[] ListeningToStates()
    {
        return new string[] { state };
    }
}
