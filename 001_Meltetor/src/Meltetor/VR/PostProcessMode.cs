namespace Meltetor.VR
{
    /// <summary>
    /// Different modes of handling VR Post-Processing.
    /// </summary>
    public enum PostProcessMode
    {
        /// <summary>
        /// No post-processing.
        /// </summary>
        None,
        /// <summary>
        /// Color grading post-processing for forward rendering.
        /// </summary>
        ColorGradingForward,
        /// <summary>
        /// Color grading ACES post-processing for forward rendering.
        /// </summary>
        ColorGradingForwardACES,
        /// <summary>
        /// PostProcessing stack v2 support.
        /// </summary>
        PostProcess,
        OFF,
        Ultra_Performance,
        Standard,
        High,
        ACES
    };
}
