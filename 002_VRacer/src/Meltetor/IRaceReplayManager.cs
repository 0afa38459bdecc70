/*
 * Declares replay control: loading, preparing, starting, stopping, unloading and saving, with
 * StartReplay returning a global-namespace Opponent. It covers a timeline of time, speed, speed
 * modifier and Vector2 range, with time and range change events, and aspect ratios picked by
 * index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Meltetor
{
    public interface IRaceReplayManager
    {
        event Action OnTimeChanged;
        event Action OnPostMove;
        event Action OnRangeChanged;
        global::Opponent StartReplay();
        void PrepareReplay();
        void StopReplay();
        void LoadReplay(string path);
        void UnloadReplay();
        /// <summary>
        /// The callback is optional and receives a bool result.
        /// </summary>
        void SaveReplay(Action<bool> callback = null);
        string ReplayStoragePath { get; }

        float Time { get; set; }
        float Speed { get; set; }
        float SpeedModifier { get; set; }
        Vector2 ReplayRange { get; set; }
        float ReplayStartTime { get; }
        float Length { get; }
        List<global::Opponent> ReplayOpponents { get; }
        bool ReplayStarted { get; }
        bool IsReplay { get; }
        AspectRatios Aspects { get; }

        event Action<float> OnRatioChanged;
        void SetAspect(int index);
        float Ratio { get; }
    }
}
