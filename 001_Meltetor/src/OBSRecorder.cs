/*
 * Starts and stops OBS recording via the DigitalSalmon wrapper when a key is pressed. Each start
 * passes the inspector settings. A cube shows while not recording and is removed once recording
 * starts.
 */
using UnityEngine;

public class OBSRecorder : MonoBehaviour
{
    public KeyCode key;

    public Transform indicatorParent;

    public Vector3 indicatorPosition;

    public Vector3 indicatorScale;

    public string collectionName = "V-Racer";

    public string sceneName = "vracer_stream";

    public bool allowOpenGl = true;

    public bool alwaysOnTop;

    public bool minimizeToTray;

    public bool skipMultiInstanceWarning = true;

    public bool portableMode;

    public bool unfilteredLog;

    public bool verbose;

    [SerializeField]
    private bool _recording;

    private GameObject _indicator;

    public bool Recording
    {
        get
        {
            return _recording;
        }
        set
        {
            // The guard stops a repeated assignment from restarting or stopping OBS again.
            if (_recording != value)
            {
                _recording = value;
                if (_recording)
                {
                    DigitalSalmon.OpenBroadcastStudio.StartRecording(new DigitalSalmon.OpenBroadcastStudio.ObsConfigInfo
                    {
                        AllowOpenGl = allowOpenGl,
                        AlwaysOnTop = alwaysOnTop,
                        CollectionName = collectionName,
                        SceneName = sceneName,
                        Verbose = verbose,
                        MinimizeToTray = minimizeToTray,
                        SkipMultiInstanceWarning = skipMultiInstanceWarning,
                        PortableMode = portableMode,
                        UnfilteredLog = unfilteredLog
                    });
                }
                else
                {
                    DigitalSalmon.OpenBroadcastStudio.Stop();
                }
                // Refresh adds or removes the cube to match the new state.
                Refresh();
            }
        }
    }

    private void Start()
    {
        // Creates the cube at startup when not recording.
        Refresh();
    }

    private void Refresh()
    {
        // After Destroy, Unity compares the destroyed object equal to null, so the cube is made
        // again after recording stops.
        if (!_recording && _indicator == null && indicatorParent != null)
        {
            _indicator = GameObject.CreatePrimitive(PrimitiveType.Cube);
            _indicator.transform.SetParent(indicatorParent);
            _indicator.transform.localPosition = indicatorPosition;
            _indicator.transform.localScale = indicatorScale;
        }
        if (_recording && _indicator != null)
        {
            UnityEngine.Object.Destroy(_indicator);
        }
    }

    private void Update()
    {
        if (UnityEngine.Input.GetKeyDown(key))
        {
            Recording = !Recording;
        }
    }
}
