// Stand-in for UnityEngine.Sprite (Unity engine), written for this project: plain, holds the part
// of a texture it shows.
namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;
        [SerializeField] private Vector4 m_Border;

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.m_PixelsPerUnit = pixelsPerUnit;
            s.m_Border = border;
            return s;
        }

        public Texture2D texture
        {
            get { return m_Texture; }
            internal set { m_Texture = value; }
        }

        public Rect rect { get { return m_Rect; } }

        public Rect textureRect { get { return m_Rect; } }

        public Vector2 pivot { get { return m_Pivot; } }

        public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

        public Vector4 border { get { return m_Border; } }

        /// <summary>The sprite's box in its local space, in world units.</summary>
        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit <= 0f ? 1f : m_PixelsPerUnit;
                Vector3 size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0f);
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / ppu, (m_Rect.height * 0.5f - m_Pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
