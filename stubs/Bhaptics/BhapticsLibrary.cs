// Stand-in for Bhaptics.SDK2.BhapticsLibrary (bHaptics SDK2), written for this project: plain, but it
// records the events played, so tests can see what reached the haptic vest.
using System.Collections.Generic;
using UnityEngine;

namespace Bhaptics.SDK2
{
    public static class BhapticsLibrary
    {
        /// <summary>Every event id played (PlayParam and PlayLoop) since the last engine reset.</summary>
        public static readonly List<string> PlayedEventIds = new List<string>();

        /// <summary>The event ids looping now (started by PlayLoop, not stopped yet).</summary>
        public static readonly List<string> LoopingEventIds = new List<string>();

        private static int s_NextRequestId = 1;

        static BhapticsLibrary()
        {
            Engine.OnReset += () =>
            {
                PlayedEventIds.Clear();
                LoopingEventIds.Clear();
            };
        }

        /// <summary>Plays an event once; returns the request id.</summary>
        public static int PlayParam(string eventId, float intensity, float duration, float angleX, float offsetY)
        {
            PlayedEventIds.Add(eventId);
            return s_NextRequestId++;
        }

        /// <summary>Plays an event again and again (every interval ms, at most maxCount times) until stopped.</summary>
        public static int PlayLoop(string eventId, float intensity, float duration, float angleX, float offsetY, int interval, int maxCount)
        {
            PlayedEventIds.Add(eventId);
            if (!LoopingEventIds.Contains(eventId)) LoopingEventIds.Add(eventId);
            return s_NextRequestId++;
        }

        public static bool StopByEventId(string eventId)
        {
            return LoopingEventIds.Remove(eventId);
        }

        public static bool StopAll()
        {
            LoopingEventIds.Clear();
            return true;
        }
    }
}
