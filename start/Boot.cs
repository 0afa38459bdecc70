using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace VRacerStart
{
    /// <summary>
    /// Starts the game as the engine starts a build: an empty engine with its persistent data
    /// folder, the network reported reachable (the stand-in services live on this machine), the
    /// game's resources folder, the scenes registered, then the boot scene loaded. The start
    /// program and the tests call the same Start.
    /// </summary>
    public static class Boot
    {
        /// <summary>
        /// As a new process starts: the fades' static state as it is first (a fade that an earlier
        /// boot's reset cut short would otherwise keep the new menu's input off), no fade running,
        /// no callbacks, no listeners of the old scenes.
        /// </summary>
        private static void NewProcessFades()
        {
            foreach (FieldInfo field in typeof(Fades).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                bool renewed = !field.FieldType.IsValueType && !typeof(Delegate).IsAssignableFrom(field.FieldType) && !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType);
                field.SetValue(null, field.FieldType.IsValueType || renewed ? Activator.CreateInstance(field.FieldType) : null);
            }
        }

        /// <summary>
        /// As a new process starts: the statics that the game sets as it runs and that decide what
        /// a later boot sees, at the values the first boot found: the editor's handle sizes (a boot
        /// in VR sets them for the controllers' pointers, 1 cm, which a mouse outside VR could not
        /// then aim at) and the view's neck angle (the host's).
        /// </summary>
        private static void NewProcessStatics()
        {
            if (_firstStatics == null)
            {
                _firstStatics = new Dictionary<FieldInfo, object>();
                foreach (FieldInfo field in typeof(Handle).GetFields(BindingFlags.Static | BindingFlags.Public).Append(typeof(Globals).GetField(nameof(Globals.cameraRotationOffset))))
                {
                    _firstStatics[field] = field.GetValue(null);
                }
            }
            foreach (KeyValuePair<FieldInfo, object> first in _firstStatics)
            {
                first.Key.SetValue(null, first.Value);
            }
        }

        private static Dictionary<FieldInfo, object> _firstStatics;

        /// <summary>
        /// The folder of the game's main code and data (002_VRacer): found from the program's
        /// folder or the current one up, else where the start was built from.
        /// </summary>
        public static string GameFolder
        {
            get
            {
                if (_gameFolder == null)
                {
                    _gameFolder = FindGameFolder(AppContext.BaseDirectory) ?? FindGameFolder(Directory.GetCurrentDirectory()) ?? BuiltGameFolder();
                    if (_gameFolder == null)
                    {
                        throw new DirectoryNotFoundException("002_VRacer/Resources not found above " + AppContext.BaseDirectory);
                    }
                }
                return _gameFolder;
            }
            set { _gameFolder = value; }
        }

        private static string _gameFolder;

        /// <summary>Where Resources.Load reads from: 002_VRacer/Resources.</summary>
        public static string ResourcesFolder
        {
            get { return Path.Combine(GameFolder, "Resources"); }
        }

        /// <summary>The default persistent data folder: ~/.vracer.</summary>
        public static string DefaultDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".vracer"); }
        }

        /// <summary>
        /// Resets the engine, registers the scenes and loads the boot scene (its objects get Awake
        /// and OnEnable now, Start in the first frame); vr: with the XR devices present; target: the
        /// build's server type, instead of the build settings' own; socketIO: an online server type's
        /// node server is the socket.io one instead of Cloud Code's.
        /// </summary>
        public static void Start(string persistentDataPath, bool vr = false, ServerType? target = null, bool socketIO = false)
        {
            // the game keeps worker threads busy (JobManager's, which end once the engine is reset
            // and destroys it); each boot gives the player's thread pool room for its tasks (web
            // requests, file and service calls) besides them
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 32) + 8, Math.Max(io, 32));

            EngineHost.Reset(Path.GetFullPath(persistentDataPath));
            NewProcessFades();
            NewProcessStatics();
            // in VR a headset and its two controllers are present from the start, as the game expects them
            EngineHost.XRDevicePresent(vr);
            EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            EngineHost.DataPath = GameFolder;
            EngineHost.ResourceFolders.Clear();
            EngineHost.ResourceFolders.Add(ResourcesFolder);
            InstallGameData(Application.persistentDataPath);
            Scenes.Target = target;
            Scenes.SocketIO = socketIO;
            Scenes.Register();
            EngineHost.LoadScene(Scenes.BootScene);
            // the platform's store, which nothing in the game registers: a stand-in that answers unpaid
            UnityEngine.Object.FindObjectOfType<Meltetor.IAPChecker>().RegisterStore(new UnpaidStore());
        }

        /// <summary>
        /// The game's data folder ($gamedata, under the persistent data) gets the shipped files it
        /// lacks (Resources/gamedata: user.txt, the local player's name); files already there are
        /// kept, so the player may edit them.
        /// </summary>
        private static void InstallGameData(string persistentDataPath)
        {
            string from = Path.Combine(ResourcesFolder, "gamedata");
            string to = Path.Combine(persistentDataPath, "gamedata");
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                string target = Path.Combine(to, Path.GetFileName(file));
                if (!File.Exists(target))
                {
                    File.Copy(file, target);
                }
            }
        }

        /// <summary>The game's folder as the start was built from it (its assembly says where).</summary>
        private static string BuiltGameFolder()
        {
            foreach (AssemblyMetadataAttribute a in typeof(Boot).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
            {
                if (a.Key == "GameFolder" && Directory.Exists(Path.Combine(a.Value, "Resources")))
                {
                    return Path.GetFullPath(a.Value);
                }
            }
            return null;
        }

        private static string FindGameFolder(string from)
        {
            for (DirectoryInfo d = new DirectoryInfo(from); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "002_VRacer");
                if (Directory.Exists(Path.Combine(candidate, "Resources")))
                {
                    return candidate;
                }
            }
            return null;
        }
    }
}
