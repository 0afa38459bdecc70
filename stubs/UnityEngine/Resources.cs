// Stand-in for UnityEngine.Resources and TextAsset (Unity engine), written for this project:
// resources are the files of the folders the host names (text and JSON; a ScriptableObject is
// read from its JSON; a .png image is a Texture2D). As the engine's asset paths, a name of another
// case is found when no file has the exact name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        internal static readonly List<string> Folders = new List<string>();
        private static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        internal static void Reset() { s_Loaded.Clear(); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found;
            if (s_Loaded.TryGetValue((path, systemTypeInstance), out found) && found) return found;
            found = LoadFile(path, systemTypeInstance);
            if (found != null) s_Loaded[(path, systemTypeInstance)] = found;
            return found;
        }

        private static string FindFile(string path)
        {
            foreach (string folder in Folders)
            {
                string dir = Path.GetDirectoryName(Path.Combine(folder, path));
                if (!Directory.Exists(dir)) continue;
                string name = Path.GetFileName(path);
                string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                    ?? Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
                if (file != null) return file;
            }
            return null;
        }

        private static Object LoadFile(string path, Type type)
        {
            string file = FindFile(path);
            if (file == null) return null;
            Object result = null;
            if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                Cloner.FillNulls(so, 0);
                result = so;
            }
            else if (type.IsAssignableFrom(typeof(Texture2D)) && file.EndsWith(".png"))
            {
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                result = texture;
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                result = new TextAsset(File.ReadAllBytes(file));
            }
            // The name is the last part of the requested path, so a file found by the
            // case-insensitive fallback keeps the requested spelling, where Unity names an asset
            // after its file.
            if (result != null) result.name = Path.GetFileName(path);
            return result;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.FindObjectsOfType<T>(true).Distinct().ToArray();
        }

        /// <summary>
        /// Unlike Unity, which frees unreferenced assets over later frames, this stub frees nothing
        /// and returns an operation already finished; objects cached by Load stay cached until
        /// Reset.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
