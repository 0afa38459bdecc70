// Stand-in for UnityEngine.Material (Unity engine), written for this project: plain, keeps the
// values set on it (Get returns what Set stored, copies and Instantiate carry them); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        /// <summary>One stored property; a list of these (not a dictionary) so that Instantiate copies them.</summary>
        [Serializable]
        internal class Property
        {
            public string name;
            public int kind;
            public float number;
            public Vector4 vector;
            public Matrix4x4 matrix;
            public Texture texture;
            public Vector2 offset;
            public Vector2 scale = Vector2.one;
        }

        internal const int KindFloat = 0, KindInt = 1, KindColor = 2, KindVector = 3, KindMatrix = 4, KindTexture = 5;

        [SerializeField] private Shader m_Shader;
        [SerializeField] private List<Property> m_Properties = new List<Property>();
        [SerializeField] private List<string> m_Keywords = new List<string>();
        [SerializeField] private List<string> m_Tags = new List<string>();
        [SerializeField] private List<string> m_DisabledPasses = new List<string>();
        [SerializeField] private int m_RenderQueue = -1;
        [SerializeField] private bool m_EnableInstancing;

        private Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            m_Shader = source.m_Shader;
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : m_Shader != null ? m_Shader.renderQueue : 2000; }
            set { m_RenderQueue = value; }
        }

        public bool enableInstancing
        {
            get { return m_EnableInstancing; }
            set { m_EnableInstancing = value; }
        }

        public int passCount { get { return 1; } }

        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set
            {
                m_Keywords.Clear();
                if (value != null) m_Keywords.AddRange(value);
            }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        // ---- storage ----

        private Property Find(string name)
        {
            for (int i = 0; i < m_Properties.Count; i++)
            {
                if (m_Properties[i].name == name) return m_Properties[i];
            }
            return null;
        }

        private Property Store(string name, int kind)
        {
            Property p = Find(name);
            if (p == null)
            {
                p = new Property { name = name };
                m_Properties.Add(p);
            }
            p.kind = kind;
            return p;
        }

        private static string N(int nameID) { return Shader.IDToName(nameID); }

        public bool HasProperty(string name) { return Find(name) != null; }
        public bool HasProperty(int nameID) { return HasProperty(N(nameID)); }
        public bool HasFloat(string name) { Property p = Find(name); return p != null && p.kind == KindFloat; }
        public bool HasInt(string name) { Property p = Find(name); return p != null && p.kind == KindInt; }
        public bool HasColor(string name) { Property p = Find(name); return p != null && p.kind == KindColor; }
        public bool HasVector(string name) { Property p = Find(name); return p != null && (p.kind == KindVector || p.kind == KindColor); }
        public bool HasTexture(string name) { Property p = Find(name); return p != null && p.kind == KindTexture; }
        public bool HasMatrix(string name) { Property p = Find(name); return p != null && p.kind == KindMatrix; }

        public void SetFloat(string name, float value) { Store(name, KindFloat).number = value; }
        public void SetFloat(int nameID, float value) { SetFloat(N(nameID), value); }
        public float GetFloat(string name) { Property p = Find(name); return p == null ? 0f : p.number; }
        public float GetFloat(int nameID) { return GetFloat(N(nameID)); }

        public void SetInt(string name, int value) { Store(name, KindInt).number = value; }
        public void SetInt(int nameID, int value) { SetInt(N(nameID), value); }
        public int GetInt(string name) { Property p = Find(name); return p == null ? 0 : (int)p.number; }
        public int GetInt(int nameID) { return GetInt(N(nameID)); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public void SetInteger(int nameID, int value) { SetInt(nameID, value); }
        public int GetInteger(string name) { return GetInt(name); }
        public int GetInteger(int nameID) { return GetInt(nameID); }

        public void SetColor(string name, Color value) { Store(name, KindColor).vector = value; }
        public void SetColor(int nameID, Color value) { SetColor(N(nameID), value); }
        public Color GetColor(string name) { Property p = Find(name); return p == null ? default(Color) : (Color)p.vector; }
        public Color GetColor(int nameID) { return GetColor(N(nameID)); }

        public void SetVector(string name, Vector4 value) { Store(name, KindVector).vector = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(N(nameID), value); }
        public Vector4 GetVector(string name) { Property p = Find(name); return p == null ? Vector4.zero : p.vector; }
        public Vector4 GetVector(int nameID) { return GetVector(N(nameID)); }

        public void SetMatrix(string name, Matrix4x4 value) { Store(name, KindMatrix).matrix = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { SetMatrix(N(nameID), value); }
        public Matrix4x4 GetMatrix(string name) { Property p = Find(name); return p == null ? Matrix4x4.identity : p.matrix; }
        public Matrix4x4 GetMatrix(int nameID) { return GetMatrix(N(nameID)); }

        public void SetTexture(string name, Texture value)
        {
            Property p = Find(name);
            if (p == null || p.kind != KindTexture) p = Store(name, KindTexture);
            p.texture = value;
        }

        public void SetTexture(int nameID, Texture value) { SetTexture(N(nameID), value); }
        public Texture GetTexture(string name) { Property p = Find(name); return p == null ? null : p.texture; }
        public Texture GetTexture(int nameID) { return GetTexture(N(nameID)); }

        private Property TextureSlot(string name)
        {
            Property p = Find(name);
            if (p == null || p.kind != KindTexture) p = Store(name, KindTexture);
            return p;
        }

        public void SetTextureOffset(string name, Vector2 value) { TextureSlot(name).offset = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { SetTextureOffset(N(nameID), value); }
        public Vector2 GetTextureOffset(string name) { Property p = Find(name); return p == null ? Vector2.zero : p.offset; }
        public void SetTextureScale(string name, Vector2 value) { TextureSlot(name).scale = value; }
        public void SetTextureScale(int nameID, Vector2 value) { SetTextureScale(N(nameID), value); }
        public Vector2 GetTextureScale(string name) { Property p = Find(name); return p == null ? Vector2.one : p.scale; }

        public string[] GetTexturePropertyNames()
        {
            List<string> names = new List<string>();
            foreach (Property p in m_Properties)
            {
                if (p.kind == KindTexture) names.Add(p.name);
            }
            return names.ToArray();
        }

        // ---- keywords, tags, passes ----

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public void SetOverrideTag(string tag, string val)
        {
            for (int i = 0; i < m_Tags.Count; i += 2)
            {
                if (m_Tags[i] == tag)
                {
                    m_Tags[i + 1] = val;
                    return;
                }
            }
            m_Tags.Add(tag);
            m_Tags.Add(val);
        }

        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }

        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            for (int i = 0; i < m_Tags.Count; i += 2)
            {
                if (m_Tags[i] == tag) return m_Tags[i + 1];
            }
            return defaultValue;
        }

        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            m_DisabledPasses.Remove(passName);
            if (!enabled) m_DisabledPasses.Add(passName);
        }

        public bool GetShaderPassEnabled(string passName) { return !m_DisabledPasses.Contains(passName); }

        /// <summary>Would make this material current for GL drawing: nothing is drawn here.</summary>
        public bool SetPass(int pass) { return pass >= 0 && pass < passCount; }

        // ---- copying ----

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) throw new ArgumentNullException("mat");
            m_Properties = new List<Property>();
            foreach (Property p in mat.m_Properties)
            {
                m_Properties.Add(new Property
                {
                    name = p.name,
                    kind = p.kind,
                    number = p.number,
                    vector = p.vector,
                    matrix = p.matrix,
                    texture = p.texture,
                    offset = p.offset,
                    scale = p.scale
                });
            }
            m_Keywords = new List<string>(mat.m_Keywords);
            m_Tags = new List<string>(mat.m_Tags);
            m_DisabledPasses = new List<string>(mat.m_DisabledPasses);
            m_RenderQueue = mat.m_RenderQueue;
            m_EnableInstancing = mat.m_EnableInstancing;
        }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (Property a in start.m_Properties)
            {
                Property b = end.Find(a.name);
                if (b == null || b.kind != a.kind) continue;
                switch (a.kind)
                {
                    case KindFloat: SetFloat(a.name, Mathf.Lerp(a.number, b.number, t)); break;
                    case KindColor: SetColor(a.name, Color.Lerp(a.vector, b.vector, t)); break;
                    case KindVector: SetVector(a.name, Vector4.Lerp(a.vector, b.vector, t)); break;
                }
            }
        }
    }
}
