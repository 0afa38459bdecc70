// Stand-in for UnityEngine.SceneManagement (Unity engine), written for this project. No scene files
// exist: a scene is made by a builder that the host registers under the scene's name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal SceneManager.SceneData Data { get { return SceneManager.DataOf(m_Handle); } }

        public string name { get { return Data == null ? null : Data.name; } }
        internal bool isLoaded { get { return Data != null && Data.loaded; } }

        internal bool IsValid() { return Data != null; }

        internal GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Engine.LiveGameObjects().Where(g => g.scene.m_Handle == h && g.transform.parent == null).ToArray();
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public int handle;
            public string name;
            public bool loaded;
        }

        private class Request
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation op;
            public int frame;
            public Scene unload;
        }

        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly List<Request> s_Requests = new List<Request>();
        private static int s_NextHandle;
        private static SceneData s_Active;
        private static SceneData s_Building;
        private static SceneData s_DontDestroy;

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_Requests.Clear();
            s_Builders.Clear();
            s_DontDestroy = null;
            s_Building = null;
            s_Active = NewScene("Untitled");
        }

        private static SceneData NewScene(string name)
        {
            SceneData d = new SceneData { handle = ++s_NextHandle, name = name, loaded = true };
            s_Scenes.Add(d);
            return d;
        }

        internal static SceneData DataOf(int handle)
        {
            if (s_DontDestroy != null && s_DontDestroy.handle == handle) return s_DontDestroy;
            return s_Scenes.FirstOrDefault(s => s.handle == handle);
        }

        internal static void Register(string name, Action build)
        {
            s_Builders[name] = build;
        }

        internal static Scene DontDestroyScene
        {
            get
            {
                if (s_DontDestroy == null) s_DontDestroy = new SceneData { handle = ++s_NextHandle, name = "DontDestroyOnLoad", loaded = true };
                return new Scene(s_DontDestroy.handle);
            }
        }

        /// <summary>The scene new objects go to: the one being built, else the active one.</summary>
        internal static Scene CreationScene
        {
            get
            {
                if (s_Active == null) s_Active = NewScene("Untitled");
                return new Scene((s_Building ?? s_Active).handle);
            }
        }

        public static int sceneCount { get { return s_Scenes.Count; } }

        public static Scene GetActiveScene() { return CreationSceneOf(s_Active); }

        private static Scene CreationSceneOf(SceneData d) { return d == null ? default(Scene) : new Scene(d.handle); }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !s_Scenes.Contains(d)) return false;
            s_Active = d;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            return CreationSceneOf(s_Scenes.FirstOrDefault(s => s.name == name));
        }

        /// <summary>Loads at the end of this frame, as the engine loads in the next one.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return;
            s_Requests.Add(new Request { name = sceneName, mode = mode, op = null, frame = -1 });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) return null;
            AsyncOperation op = new AsyncOperation();
            s_Requests.Add(new Request { name = sceneName, mode = mode, op = op, frame = Time.frameCount });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        internal static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unlike Unity, which refuses to unload the last loaded scene and returns null with an
            // error, this stub queues it; once it is unloaded no scene is active, and
            // CreationScene then makes a new Untitled one.
            if (!scene.IsValid() || !scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            AsyncOperation op = new AsyncOperation();
            s_Requests.Add(new Request { unload = scene, op = op, frame = Time.frameCount });
            return op;
        }

        private static bool Known(string sceneName)
        {
            if (sceneName != null && s_Builders.ContainsKey(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        /// <summary>Called in the frame loop: finishes the asynchronous requests made in earlier frames.</summary>
        internal static void Tick()
        {
            foreach (Request r in s_Requests.ToList())
            {
                if (r.op == null || r.frame >= Time.frameCount) continue;
                s_Requests.Remove(r);
                if (r.name != null) Load(r.name, r.mode);
                else Unload(r.unload);
                r.op.Finish();
            }
        }

        /// <summary>Called at the end of a frame: runs the synchronous LoadScene requests.</summary>
        internal static void FlushSceneLoads()
        {
            foreach (Request r in s_Requests.Where(x => x.op == null).ToList())
            {
                s_Requests.Remove(r);
                Load(r.name, r.mode);
            }
        }

        /// <summary>Builds the scene now: its objects get Awake and OnEnable once all are made.</summary>
        internal static Scene Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_Scenes.ToList()) Unload(new Scene(old.handle));
            }
            SceneData d = NewScene(sceneName);
            Scene scene = new Scene(d.handle);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = d;
            SceneData previous = s_Building;
            Engine.Defer(() =>
            {
                s_Building = d;
                try
                {
                    s_Builders[sceneName]();
                }
                finally
                {
                    s_Building = previous;
                }
            });
            if (mode == LoadSceneMode.Single) Time.LevelLoaded();
            return scene;
        }

        private static void Unload(Scene scene)
        {
            SceneData d = scene.Data;
            if (d == null || !s_Scenes.Contains(d)) return;
            foreach (GameObject go in scene.GetRootGameObjects()) Object.DestroyImmediate(go);
            d.loaded = false;
            s_Scenes.Remove(d);
            if (s_Active == d) s_Active = s_Scenes.FirstOrDefault();
        }
    }
}
