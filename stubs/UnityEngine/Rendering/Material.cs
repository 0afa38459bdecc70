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
        }

        internal const int KindFloat = 0, KindInt = 1, KindColor = 2, KindVector = 3, KindMatrix = 4, KindTexture = 5;

        [SerializeField] private Shader m_Shader;
        [SerializeField] private List<Property> m_Properties = new List<Property>();
        [SerializeField] private List<string> m_Keywords = new List<string>();
        [SerializeField] private List<string> m_Tags = new List<string>();
        [SerializeField] private List<string> m_DisabledPasses = new List<string>();
        [SerializeField] private int m_RenderQueue = -1;

        private Material() { }

        public Material(Shader shader) { m_Shader = shader; }

        internal Material(Material source)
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

        /// <summary>
        /// Always 1 in this stub, so SetPass accepts only pass 0, while Unity's passCount is the
        /// number of passes in the shader.
        /// </summary>
        private int passCount { get { return 1; } }

        public Color color
        {
            // A material on which _Color was never set gives default(Color) here with no message,
            // while Unity logs an error when the shader has no _Color property.
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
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

        /// <summary>
        /// True only after one of the Set methods has stored that name, whatever the shader is;
        /// Unity also reports true for a property the shader declares but that was never set.
        /// </summary>
        public bool HasProperty(string name) { return Find(name) != null; }

        public void SetFloat(string name, float value) { Store(name, KindFloat).number = value; }
        public float GetFloat(string name) { Property p = Find(name); return p == null ? 0f : p.number; }

        public void SetInt(string name, int value) { Store(name, KindInt).number = value; }

        public void SetColor(string name, Color value) { Store(name, KindColor).vector = value; }
        public Color GetColor(string name) { Property p = Find(name); return p == null ? default(Color) : (Color)p.vector; }

        public void SetVector(string name, Vector4 value) { Store(name, KindVector).vector = value; }

        public void SetMatrix(string name, Matrix4x4 value) { Store(name, KindMatrix).matrix = value; }

        public void SetTexture(string name, Texture value)
        {
            Property p = Find(name);
            if (p == null || p.kind != KindTexture) p = Store(name, KindTexture);
            p.texture = value;
        }

        public Texture GetTexture(string name) { Property p = Find(name); return p == null ? null : p.texture; }

        // ---- keywords, tags, passes ----

        public void EnableKeyword(string keyword)
        {
            if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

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

        public void SetShaderPassEnabled(string passName, bool enabled)
        {
            m_DisabledPasses.Remove(passName);
            if (!enabled) m_DisabledPasses.Add(passName);
        }

        /// <summary>Would make this material current for GL drawing: nothing is drawn here.</summary>
        public bool SetPass(int pass) { return pass >= 0 && pass < passCount; }

        // ---- copying ----

        private void CopyPropertiesFromMaterial(Material mat)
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
                    texture = p.texture
                });
            }
            m_Keywords = new List<string>(mat.m_Keywords);
            m_Tags = new List<string>(mat.m_Tags);
            m_DisabledPasses = new List<string>(mat.m_DisabledPasses);
            m_RenderQueue = mat.m_RenderQueue;
        }
    }
}
