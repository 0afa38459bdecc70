namespace Meltetor.StateMachines
{
    /// <summary>
    /// This interface should be implemented by classes that want to get notified about state changes
    /// </summary>
    public interface IStateListener
    {
        /// <summary>
        /// Called when a state changes
        /// </summary>
        void OnEnterState(SingleState state);
    }
}
