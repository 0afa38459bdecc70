namespace Meltetor.VR
{
    /// <summary>
    /// Name of each finger in a hand.
    /// </summary>
    public enum FingerName
    {
        /// <summary>
        /// The thumb.
        /// </summary>
        Thumb = 0,
        /// <summary>
        /// The index finger.
        /// </summary>
        Index = 1,
        /// <summary>
        /// The middle finger.
        /// </summary>
        Middle = 2,
        /// <summary>
        /// The ring finger.
        /// </summary>
        Ring = 3,
        /// <summary>
        /// The pinky finger.
        /// </summary>
        Pinky = 4
    }
}
