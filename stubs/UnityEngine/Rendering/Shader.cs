// Stand-in for UnityEngine.Shader and ShaderVariantCollection (Unity engine), written for this
// project: plain. Find gives one shader per name; property ids and the global values and keywords
// are kept so that Get returns what Set stored.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();
        private static readonly Dictionary<string, float> s_Floats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector4> s_Vectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, Matrix4x4> s_Matrices = new Dictionary<string, Matrix4x4>();
        private static readonly Dictionary<string, Texture> s_Textures = new Dictionary<string, Texture>();
        private static readonly HashSet<string> s_Keywords = new HashSet<string>();
        private static readonly object s_Lock = new object();

        [SerializeField] private int m_RenderQueue = 2000;
        [SerializeField] private int m_MaximumLOD = -1;

        private Shader() { }

        public int renderQueue { get { return m_RenderQueue; } }

        public bool isSupported { get { return true; } }

        public int maximumLOD
        {
            get { return m_MaximumLOD; }
            set { m_MaximumLOD = value; }
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        /// <summary>The shader of that name; every name is found (the same object each time).</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            lock (s_Lock)
            {
                Shader s;
                if (!s_ByName.TryGetValue(name, out s) || s == null)
                {
                    s = new Shader();
                    s.name = name;
                    if (name.Contains("Transparent")) s.m_RenderQueue = 3000;
                    s_ByName[name] = s;
                }
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Lock)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Names.Count + 1;
                    s_Ids[name] = id;
                    s_Names.Add(name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (s_Lock)
            {
                return id >= 1 && id <= s_Names.Count ? s_Names[id - 1] : "#" + id;
            }
        }

        // ---- global values ----

        public static void SetGlobalFloat(string name, float value) { lock (s_Lock) s_Floats[name] = value; }
        public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToName(nameID), value); }
        public static float GetGlobalFloat(string name) { lock (s_Lock) { float v; return s_Floats.TryGetValue(name, out v) ? v : 0f; } }
        public static float GetGlobalFloat(int nameID) { return GetGlobalFloat(IDToName(nameID)); }

        public static void SetGlobalInt(string name, int value) { SetGlobalFloat(name, value); }
        public static void SetGlobalInt(int nameID, int value) { SetGlobalFloat(nameID, value); }
        public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
        public static int GetGlobalInt(int nameID) { return (int)GetGlobalFloat(nameID); }

        public static void SetGlobalVector(string name, Vector4 value) { lock (s_Lock) s_Vectors[name] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { SetGlobalVector(IDToName(nameID), value); }
        public static Vector4 GetGlobalVector(string name) { lock (s_Lock) { Vector4 v; return s_Vectors.TryGetValue(name, out v) ? v : Vector4.zero; } }
        public static Vector4 GetGlobalVector(int nameID) { return GetGlobalVector(IDToName(nameID)); }

        public static void SetGlobalColor(string name, Color value) { SetGlobalVector(name, value); }
        public static void SetGlobalColor(int nameID, Color value) { SetGlobalVector(nameID, value); }
        public static Color GetGlobalColor(string name) { return GetGlobalVector(name); }
        public static Color GetGlobalColor(int nameID) { return GetGlobalVector(nameID); }

        public static void SetGlobalMatrix(string name, Matrix4x4 value) { lock (s_Lock) s_Matrices[name] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { SetGlobalMatrix(IDToName(nameID), value); }
        public static Matrix4x4 GetGlobalMatrix(string name) { lock (s_Lock) { Matrix4x4 v; return s_Matrices.TryGetValue(name, out v) ? v : Matrix4x4.identity; } }
        public static Matrix4x4 GetGlobalMatrix(int nameID) { return GetGlobalMatrix(IDToName(nameID)); }

        public static void SetGlobalTexture(string name, Texture value) { lock (s_Lock) s_Textures[name] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { SetGlobalTexture(IDToName(nameID), value); }
        public static Texture GetGlobalTexture(string name) { lock (s_Lock) { Texture v; return s_Textures.TryGetValue(name, out v) ? v : null; } }
        public static Texture GetGlobalTexture(int nameID) { return GetGlobalTexture(IDToName(nameID)); }

        public static void EnableKeyword(string keyword) { lock (s_Lock) s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_Lock) s_Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (s_Lock) return s_Keywords.Contains(keyword); }

        public static void WarmupAllShaders() { }

        /// <summary>Forgets the global values and keywords, as a new run of the player starts without them.</summary>
        internal static void ResetGlobals()
        {
            lock (s_Lock)
            {
                s_Floats.Clear();
                s_Vectors.Clear();
                s_Matrices.Clear();
                s_Textures.Clear();
                s_Keywords.Clear();
                globalMaximumLOD = int.MaxValue;
            }
        }
    }

    public sealed class ShaderVariantCollection : Object
    {
        [SerializeField] private int m_VariantCount;
        private bool m_WarmedUp;

        public ShaderVariantCollection() { }

        public int shaderCount { get { return m_VariantCount > 0 ? 1 : 0; } }

        public int variantCount { get { return m_VariantCount; } }

        public int warmedUpVariantCount { get { return m_WarmedUp ? m_VariantCount : 0; } }

        public bool isWarmedUp { get { return m_WarmedUp; } }

        public void WarmUp() { m_WarmedUp = true; }

        public void Clear()
        {
            m_VariantCount = 0;
            m_WarmedUp = false;
        }
    }
}
