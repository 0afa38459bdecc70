using UnityEngine;

/// <summary>
/// Base class for all scripts or empty gameobjects that are going to register themselves to the state manager and be notified of changes.
/// Will change the enabled state of the listener when the state enter/exits its state ID.
/// </summary>
public class StateListenerWithUpdate : MonoBehaviour, IOldStateListener
{
    public string state = "";
    public bool deactivateWhenInChildrenStates = false;

    public virtual void Start()
    {
        JMonoSingleton<OldStateManager>.Instance.AddListener(this);
        // Starts disabled and is enabled only while its state is active.
        enabled = false;
    }

    public void OnEnterState(string stateFullId)
    {
        enabled = true;
    }

    public void OnExitState(string stateFullId)
    {
        enabled = false;
    }

    /// <summary>
    /// Entering a child disables this only when the flag is set, but leaving a child always
    /// re-enables it.
    /// </summary>
    public void OnEnterChildState(string stateFullId, string childId)
    {
        if (deactivateWhenInChildrenStates)
        {
            enabled = false;
        }
    }

    public void OnExitChildState(string stateFullId, string childId)
    {
        enabled = true;
    }

    public string[] ListeningToStates()
    {
        // Lowercased because state ids are stored lowercase.
        return new string[] { state.ToLower() };
    }
}
