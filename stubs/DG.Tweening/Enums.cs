// Stand-in for the enums of DOTween (DG.Tweening, by Demigiant), written for this project.
namespace DG.Tweening
{
    /// <summary>The easing curves; DOTween.defaultEaseType (OutQuad) is used when none is set.</summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InQuint,
        OutQuint,
        InOutQuint,
        InExpo,
        OutExpo,
        InOutExpo,
        InCirc,
        OutCirc,
        InOutCirc,
        InElastic,
        OutElastic,
        InOutElastic,
        InBack,
        OutBack,
        InOutBack,
        InBounce,
        OutBounce,
        InOutBounce
    }

    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Odd loops run backwards, from the end value to the start value.</summary>
        Yoyo,
        /// <summary>Each loop goes on from where the last one ended, by the same change.</summary>
        Incremental
    }

    public enum RotateMode
    {
        /// <summary>The shortest way, never more than 360 degrees.</summary>
        Fast,
        /// <summary>Interpolates the euler angles as given, so it can go beyond 360 degrees.</summary>
        FastBeyond360,
        /// <summary>Adds the given euler angles to the rotation, around the world axes.</summary>
        WorldAxisAdd,
        /// <summary>Adds the given euler angles to the rotation, around the local axes.</summary>
        LocalAxisAdd
    }

    public enum UpdateType
    {
        /// <summary>After the Update phase of each frame.</summary>
        Normal,
        /// <summary>After the LateUpdate phase of each frame.</summary>
        Late,
        /// <summary>Treated as Normal: ticked once a frame by that frame's time.</summary>
        Fixed,
        /// <summary>Only by DOTween.ManualUpdate.</summary>
        Manual
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }
}
