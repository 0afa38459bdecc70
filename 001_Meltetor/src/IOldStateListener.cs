/// <summary>
/// Enter and exit callbacks for states and their child states, identified by full id, plus the list
/// of states being listened to.
/// </summary>
public interface IOldStateListener
{
    void OnEnterState(string stateFullId);

    void OnExitState(string stateFullId);

    void OnEnterChildState(string stateFullId, string childId);

    void OnExitChildState(string stateFullId, string childId);

    string[] ListeningToStates();
}
