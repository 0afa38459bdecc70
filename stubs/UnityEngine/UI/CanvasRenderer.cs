// Stand-in for UnityEngine.CanvasRenderer (Unity engine), written for this project: plain, holds
// the color the UI's transitions give it; nothing is drawn.
namespace UnityEngine
{
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;

        public bool cull { get; set; }

        internal void SetColor(Color color) { m_Color = color; }

        internal Color GetColor() { return m_Color; }
    }
}
