// Stand-in for UnityEngine.Shader and ShaderVariantCollection (Unity engine), written for this
// project: plain. Find gives one shader per name; the global values and keywords are kept so that
// Get returns what Set stored.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, float> s_Floats = new Dictionary<string, float>();
        private static readonly Dictionary<string, Vector4> s_Vectors = new Dictionary<string, Vector4>();
        private static readonly HashSet<string> s_Keywords = new HashSet<string>();
        private static readonly object s_Lock = new object();

        [SerializeField] private int m_RenderQueue = 2000;

        private Shader() { }

        internal int renderQueue { get { return m_RenderQueue; } }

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

        // ---- global values ----

        public static void SetGlobalFloat(string name, float value) { lock (s_Lock) s_Floats[name] = value; }
        public static float GetGlobalFloat(string name) { lock (s_Lock) { float v; return s_Floats.TryGetValue(name, out v) ? v : 0f; } }

        public static void SetGlobalVector(string name, Vector4 value) { lock (s_Lock) s_Vectors[name] = value; }
        public static Vector4 GetGlobalVector(string name) { lock (s_Lock) { Vector4 v; return s_Vectors.TryGetValue(name, out v) ? v : Vector4.zero; } }

        public static void EnableKeyword(string keyword) { lock (s_Lock) s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_Lock) s_Keywords.Remove(keyword); }

        /// <summary>Forgets the global values and keywords, as a new run of the player starts without them.</summary>
        internal static void ResetGlobals()
        {
            lock (s_Lock)
            {
                s_Floats.Clear();
                s_Vectors.Clear();
                s_Keywords.Clear();
            }
        }
    }

    public sealed class ShaderVariantCollection : Object
    {
        [SerializeField] private int m_VariantCount;
        private bool m_WarmedUp;

        public ShaderVariantCollection() { }

        public int variantCount { get { return m_VariantCount; } }

        public int warmedUpVariantCount { get { return m_WarmedUp ? m_VariantCount : 0; } }

        public void WarmUp() { m_WarmedUp = true; }
    }
}
