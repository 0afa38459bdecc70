namespace Meltetor.UI.Interface
{
    /// <summary>
    /// Edit is 0, so an unset field means Edit.
    /// </summary>
    public enum InterfaceMode
    {
        /// <summary>
        /// UI View with all edition functionalities
        /// </summary>
        Edit,

        /// <summary>
        /// UI View with limited functionality
        /// </summary>
        ReadOnly
    }
}
