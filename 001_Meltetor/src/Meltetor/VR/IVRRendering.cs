using System;

namespace Meltetor.VR
{
    /// <summary>
    /// Implemented by classes that handle VR rendering operations.
    /// </summary>
    public interface IVRRendering
    {
        /// <summary>
        /// The name of the connected headset.
        /// </summary>
        string Headset { get; set; }
        /// <summary>
        /// Is VR available.
        /// </summary>
        bool IsVR { get; }
        /// <summary>
        /// Modes for handling post-processing effects in vr.
        /// </summary>
        PostProcessMode PostProcessMode { get; set; }
        /// <summary>
        /// Quality level of foveated rendering, 0-4.
        /// </summary>
        int FFR { get; set; }
        /// <summary>
        /// Event for when VR presence status changes.
        /// </summary>
        event Action<bool> OnPresenceChanged;
        /// <summary>
        /// Event for when VR is recentered.
        /// </summary>
        event Action OnRecenter;
        /// <summary>
        /// Event for when the post-process mode changes.
        /// </summary>
        event Action<PostProcessMode> OnPostProcessModeChanged;
    }
}
