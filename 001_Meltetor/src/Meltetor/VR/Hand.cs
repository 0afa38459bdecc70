namespace Meltetor.VR
{
    /// <summary>
    /// Hand type that can be numbered.
    /// </summary>
    public enum Hand
    {
        /// <summary>
        /// Left hand.
        /// </summary>
        Left = 0,
        /// <summary>
        /// Right hand.
        /// </summary>
        Right = 1,
        /// <summary>
        /// Both hands.
        /// </summary>
        Both = 2
    }
}
