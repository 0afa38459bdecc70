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

    /// <summary>Runs frames until done, giving work on other threads a moment between frames; false after maxFrames.</summary>
    protected static bool RunUntil(Func<bool> done, int maxFrames = 500)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            Thread.Sleep(2);
            EngineHost.Frame();
        }
        return done();
    }
}
