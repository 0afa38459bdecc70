// Stand-in for UnityEngine.AssetBundle (Unity engine), written for this project: no bundle files
// can be read here, so a bundle is one the host registered under the bundle's file name
// (EngineHost.RegisterAssetBundle); loading any other gives null, as for data that is no bundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly Dictionary<string, Object[]> s_Registered = new Dictionary<string, Object[]>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        private Object[] m_Assets = new Object[0];

        private AssetBundle() { }

        internal static void Register(string fileName, Object[] assets)
        {
            lock (s_Registered) s_Registered[Path.GetFileName(fileName)] = assets ?? new Object[0];
        }

        /// <summary>The registered bundle whose file name ends the path or URL; null if there is none.</summary>
        internal static AssetBundle Open(string pathOrUrl)
        {
            if (string.IsNullOrEmpty(pathOrUrl)) return null;
            string file = pathOrUrl;
            int query = file.IndexOfAny(new[] { '?', '#' });
            if (query >= 0) file = file.Substring(0, query);
            file = Path.GetFileName(file.Replace('\\', '/'));
            Object[] assets;
            lock (s_Registered)
            {
                if (!s_Registered.TryGetValue(file, out assets)) return null;
            }
            AssetBundle b = new AssetBundle { name = file, m_Assets = assets };
            lock (s_Loaded) s_Loaded.Add(b);
            return b;
        }

        public static AssetBundle LoadFromFile(string path) { return Open(path); }

        public static AssetBundle LoadFromMemory(byte[] binary) { return null; }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            lock (s_Loaded) return s_Loaded.Where(b => b != null).ToList();
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (AssetBundle b in GetAllLoadedAssetBundles()) b.Unload(unloadAllObjects);
        }

        public Object mainAsset { get { return m_Assets.Length > 0 ? m_Assets[0] : null; } }

        public bool isStreamedSceneAssetBundle { get { return false; } }

        public string[] GetAllAssetNames() { return m_Assets.Where(a => a != null).Select(a => a.name.ToLowerInvariant()).ToArray(); }

        public string[] GetAllScenePaths() { return new string[0]; }

        public bool Contains(string name) { return LoadAsset(name, typeof(Object)) != null; }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        /// <summary>By the asset's name or a path ending in it, case-insensitively.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (name == null) return null;
            string n = Path.GetFileNameWithoutExtension(name);
            return m_Assets.FirstOrDefault(a => a != null && type.IsInstanceOfType(a) && string.Equals(a.name, n, StringComparison.OrdinalIgnoreCase));
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }

        public T[] LoadAllAssets<T>() where T : Object { return m_Assets.OfType<T>().Where(a => a != null).ToArray(); }

        public Object[] LoadAllAssets(Type type) { return m_Assets.Where(a => a != null && type.IsInstanceOfType(a)).ToArray(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_Loaded) s_Loaded.Remove(this);
            m_Assets = new Object[0];
            DestroyImmediate(this);
        }
    }
}
