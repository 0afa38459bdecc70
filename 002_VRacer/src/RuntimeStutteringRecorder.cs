/*
 * While enabled, writes a StutterDebugger line per frame to a text file under persistent data. The
 * file is overwritten on each enable, flushed after every write and closed on disable.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class RuntimeStutteringRecorder : JMonoBehaviour
{
    public string fileName = "debug_log.txt";

    private string filePath;

    private StreamWriter writer;

    private StutterDebugger _stutter;

    void OnEnable()
    {
        filePath = Path.Combine(Application.persistentDataPath, fileName);
        try
        {
            // false overwrites any previous log; if creation fails, writer stays null and every
            // write below is skipped.
            writer = new StreamWriter(filePath, false);
            writer.AutoFlush = true;
            Debug.Log("Logging to: " + filePath);
        }
        catch (IOException ex)
        {
            Debug.LogError("Failed to create debug log: " + ex.Message);
        }

        _stutter = new StutterDebugger();
        RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;
    }

    private void LateUpdate()
    {
        RenderPipelineManager.beginCameraRendering -= OnBeginCameraRendering;
        // Write returns null for frames under 2 ms, and WriteLine of null emits just a line break.
        if (writer != null)
            writer.WriteLine(_stutter.Write());
    }

    void OnDisable()
    {
        if (writer != null)
        {
            writer.Flush();
            writer.Close();
            writer = null;
        }
    }
    void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (camera.cameraType == CameraType.Game || camera.cameraType == CameraType.VR)
        {
            if (writer != null)
            {
                string str=_stutter.Write();
                if (!string.IsNullOrEmpty(str)) writer.WriteLine();
            }
        }
    }
}
