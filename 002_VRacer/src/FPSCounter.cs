/*
 * Shows an average frame rate on a UI Text, recomputed every frameAccumulation frames from
 * wall-clock time. It is hidden when checkForLocalSettings is on and the dashboard setting is off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
    public int frameAccumulation = 20;
    public bool checkForLocalSettings = false;

    Text fps;
    DateTime _start;
    int _fpsCount;

    void Awake()
    {
        fps = GetComponent<Text>();
        _start = DateTime.Now;
    }

    void Update()
    {
        fps.enabled = !checkForLocalSettings || JMonoSingleton<LocalSettingsManager>.Instance.Settings.showFpsOnDashboard.Value;

        if (fps.enabled)
        {
            _fpsCount = ((_fpsCount + 1) % frameAccumulation);
            if (_fpsCount == 0)
            {
                // Average seconds per frame; for example, 20 frames over 0.25 s gives 0.0125 s,
                // displayed as 80.
                var tspan = DateTime.Now.Subtract(_start).TotalSeconds / frameAccumulation;
                fps.text = "FPS: " + Mathf.RoundToInt((float)(1 / tspan));
                _start = DateTime.Now;
            }   
        }
    }
}
