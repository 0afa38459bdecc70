/*
 * In debug builds, enabling this component starts the profiler writing a binary log to a numbered
 * file under persistent data. Disabling stops it, and Update disables the component once
 * stopAfterSeconds of real time have passed. In non-debug builds the component disables and
 * destroys itself on enable.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

public class RuntimeProfilerRecorder : JMonoBehaviour
{
    [Tooltip("Stop profiling after this duration (seconds). Set to 0 for manual stop.")]
    public float stopAfterSeconds = 60f;

    private string _outputFileName = "profiler_capture_*.raw";

    protected string Output { get { return Application.persistentDataPath + "/" + _outputFileName.Replace("*", _count.ToString()); } }

    private bool _isProfiling = false;
    private float _startTime=0f;
    private int _count = 0;

    void OnEnable()
    {
        if (!Debug.isDebugBuild)
        {
            this.enabled = false;
            Destroy(this);
            return;
        }

        StartProfiler();
    }

    void Update()
    {
        if (_isProfiling && stopAfterSeconds > 0f && Time.realtimeSinceStartup - _startTime > stopAfterSeconds)
        {
            // Disabling triggers OnDisable, which is what actually stops the profiler.
            this.enabled = false;
        }
    }

    public void StartProfiler()
    {
        if (_isProfiling)
            return;

        // Raises _count until Output names a file that does not exist; the count persists, so
        // later starts continue from there.
        while (File.Exists(Output))
        {
            _count++;
        }

        Profiler.logFile = Output;
        Profiler.enableBinaryLog = true;
        Profiler.enabled = true;

        // Real time since startup ignores the time scale, so pausing the game does not delay the
        // stop.
        _startTime = Time.realtimeSinceStartup;

        _isProfiling = true;
        JLog("Started logging to: " + Output);
    }

    void OnDisable()
    {
        if (!_isProfiling)
            return;

        Profiler.enabled = false;
        _isProfiling = false;
        JLog("Stopped logging.");
    }

}
