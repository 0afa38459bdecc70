// Stand-in for UnityEngine.Sprite (Unity engine), written for this project: plain, holds the
// texture it shows.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;

        private Sprite() { }

        internal Texture2D texture
        {
            get { return m_Texture; }
        }
    }
}
