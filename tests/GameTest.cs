using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty engine with its own persistent data folder.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        EngineHost.LogToConsole = false;
        EngineHost.Reset(DataPath);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    /// <summary>A scene object whose fields are set before its Awake, as a loaded scene's are.</summary>
    protected static T Make<T>(string name, Action<T> setup = null) where T : Component
    {
        return EngineHost.Build(() =>
        {
            T c = new GameObject(name).AddComponent<T>();
            if (setup != null) setup(c);
            return c;
        });
    }

    /// <summary>
    /// The boot scene's Globals with its build settings; its cameras sit under an inactive object,
    /// so their stackers (which need the VR rendering service) stay asleep.
    /// </summary>
    protected static Globals MakeGlobals(ServerType server, Action<BuildSettingsData> setup = null)
    {
        BuildSettingsData settings = ScriptableObject.CreateInstance<BuildSettingsData>();
        settings.target = new BuildTargetDefinition { type = server };
        if (setup != null) setup(settings);
        return Make<Globals>("globals", g =>
        {
            GameObject rig = new GameObject("cameras");
            rig.SetActive(false);
            g.gameCamera = StackedCamera("game", rig.transform);
            g.uiCamera = StackedCamera("ui", rig.transform);
            g.settings = settings;
        });
    }

    static Camera StackedCamera(string name, Transform parent)
    {
        Camera camera = new GameObject(name).AddComponent<Camera>();
        camera.transform.SetParent(parent);
        camera.gameObject.AddComponent<Meltetor.CameraStacker>().uiCamera = camera;
        return camera;
    }

    /// <summary>Runs frames until done, giving work on other threads a moment between frames; false after ten seconds.</summary>
    protected static bool RunUntil(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(10);
        while (!done() && DateTime.Now < end)
        {
            Thread.Sleep(2);
            EngineHost.Frame();
        }
        return done();
    }
}
