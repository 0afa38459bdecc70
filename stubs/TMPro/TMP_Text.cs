// Stand-in for TMPro.TMP_Text (TextMesh Pro package), written for this project: plain, the text of a
// TextMesh Pro component with its font and color; no glyphs or mesh are made.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private TMP_FontAsset m_fontAsset;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        /// <summary>Rebuilds the text's mesh at once; nothing to build here.</summary>
        public virtual void ForceMeshUpdate() { }
    }
}
