// The host's part of the Application stand-in, written for this project and called only by start/
// and the tests: the network state the player reports, the data folder, and quitting as the engine
// quits.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private static readonly string s_DefaultDataPath = Application.dataPath;

        static EngineHost()
        {
            Engine.OnReset += ResetApplication;
        }

        /// <summary>Reset puts the network state and the data folder back to their defaults.</summary>
        private static void ResetApplication()
        {
            Application.internetReachability = NetworkReachability.NotReachable;
            Application.dataPath = s_DefaultDataPath;
            Application.isFocused = true;
        }

        /// <summary>What Application.isFocused reports: whether the player's window has the focus (true until set, and after Reset).</summary>
        public static bool Focused
        {
            get { return Application.isFocused; }
            set { Application.isFocused = value; }
        }

        /// <summary>What Application.internetReachability reports (NotReachable until set, and after Reset).</summary>
        public static NetworkReachability InternetReachability
        {
            get { return Application.internetReachability; }
            set { Application.internetReachability = value; }
        }

        /// <summary>Application.dataPath: the folder of the game's data (the start sets the one holding
        /// Resources; the program's folder until set, and after Reset).</summary>
        public static string DataPath
        {
            get { return Application.dataPath; }
            set { Application.dataPath = value; }
        }

        /// <summary>
        /// Quits as the engine does when the player closes: every active behaviour gets
        /// OnApplicationQuit, then every object is destroyed (OnDisable, OnDestroy): the scenes' ones,
        /// the newest first, then the DontDestroyOnLoad ones.
        /// </summary>
        public static bool Quit()
        {
            Application.Quit();
            foreach (MonoBehaviour b in Engine.FindObjects(typeof(MonoBehaviour), false).Cast<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled) Messages.Call(b, "OnApplicationQuit");
            }
            // the scenes' objects, the newest first (managers and services outlive those using
            // them), then those kept with DontDestroyOnLoad
            SceneManagement.Scene kept = SceneManagement.SceneManager.DontDestroyScene;
            List<GameObject> roots = Engine.LiveGameObjects().Where(g => g.transform.parent == null).Reverse().ToList();
            foreach (GameObject go in roots.Where(g => g.scene != kept).Concat(roots.Where(g => g.scene == kept)).ToList())
            {
                if (go != null) Object.DestroyImmediate(go);
            }
            return true;
        }
    }
}
