namespace Meltetor.StateMachines
{
    /// <summary>
    /// Dictates how to search on the hierarchy
    /// </summary>
    public enum StateSearchPattern
    {
        /// <summary>
        /// search everything
        /// </summary>
        All,

        /// <summary>
        /// find only this state
        /// </summary>
        OnlyThisState,

        /// <summary>
        /// find only direct and all child-states
        /// </summary>
        StateAndChildren,

        /// <summary>
        /// find only direct-child-states and subsequents
        /// </summary>
        DirectChildrenAndDown,

        /// <summary>
        /// find only direct-child-states
        /// </summary>
        DirectChildrenOnly,

        /// <summary>
        /// find all but this
        /// </summary>
        AllButThisState
    }
}
