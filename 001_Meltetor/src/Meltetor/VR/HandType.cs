namespace Meltetor.VR
{
    /// <summary>
    /// Class of hand, intended for string-based usage.
    /// </summary>
    public enum HandType
    {
        /// <summary>
        /// Right hand.
        /// </summary>
        right = 0,
        /// <summary>
        /// Left hand.
        /// </summary>
        left = 1,
        /// <summary>
        /// Both hands.
        /// </summary>
        both = 2,
        RIGHT = right,
        LEFT = left,
        Left = left
    }
}
