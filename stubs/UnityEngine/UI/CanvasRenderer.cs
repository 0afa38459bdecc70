// Stand-in for UnityEngine.CanvasRenderer (Unity engine), written for this project: plain, holds
// the color and alpha the UI's transitions give it; nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;

        public bool cull { get; set; }

        public void SetColor(Color color) { m_Color = color; }

        public Color GetColor() { return m_Color; }

        public void SetAlpha(float alpha) { m_Color.a = alpha; }

        public float GetAlpha() { return m_Color.a; }

        public void Clear() { }
    }
}
