// Stand-in for TMPro.TMP_Text (TextMesh Pro package), written for this project: plain, the text of a
// TextMesh Pro component with its font and color; no glyphs or mesh are made.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_isRichText = true;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_text == v) return;
                m_text = v;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public void SetText(string sourceText) { text = sourceText; }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set { m_sharedMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set { m_isRichText = value; }
        }

        /// <summary>Rebuilds the text's mesh at once; nothing to build here.</summary>
        public virtual void ForceMeshUpdate() { }
    }
}
