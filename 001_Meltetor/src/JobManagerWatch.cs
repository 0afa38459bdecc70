/*
 * Measures time for JobManager's per-frame budget. Update resets startTime each frame, and
 * CurrentFrameTimeMilliSeconds reports the milliseconds since then, never below 0.001. A separate
 * local watch times finalization slices.
 */
using System;
using UnityEngine;

public class JobManagerWatch : MonoBehaviour
{
    [Header("This script should be set to run BEFORE any other script in the loop")]
    DateTime startTime;

    DateTime _localWatch;

    public float frameTime;

    public float CurrentFrameTimeMilliSeconds => Mathf.Max(0.001f, (float)DateTime.Now.Subtract(startTime).TotalMilliseconds);

    public float LocalWatchTimeMilliSeconds =>  (float)DateTime.Now.Subtract(_localWatch).TotalMilliseconds;

    public void StartLocalWatch() { _localWatch = DateTime.Now; }

    void Awake()
    {
        // Calling Update here sets startTime before the first frame.
        Update();
    }

    void Update()
    {
        startTime = DateTime.Now;
    }
}
