// Stand-in for UnityEngine.Texture and its enums (Unity engine), written for this project: plain,
// holds its values; nothing is drawn.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        DXT1 = 10,
        DXT5 = 12,
        BC7 = 25
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;
        [SerializeField] private FilterMode m_FilterMode = FilterMode.Bilinear;
        [SerializeField] private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
        [SerializeField] internal int m_MipmapCount = 1;
        [SerializeField] internal Rendering.TextureDimension m_Dimension = Rendering.TextureDimension.Tex2D;

        public virtual int width
        {
            get { return m_Width; }
            // Plain Texture stores any value set here, while Unity's base Texture throws
            // NotImplementedException on set.
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public FilterMode filterMode
        {
            get { return m_FilterMode; }
            set { m_FilterMode = value; }
        }

        public TextureWrapMode wrapMode
        {
            get { return m_WrapMode; }
            set { m_WrapMode = value; }
        }

        public int mipmapCount { get { return m_MipmapCount; } }

        public virtual Rendering.TextureDimension dimension
        {
            get { return m_Dimension; }
            set { m_Dimension = value; }
        }

        internal static int MipCount(int width, int height)
        {
            int size = Mathf.Max(width, height);
            int count = 1;
            while (size > 1)
            {
                size >>= 1;
                count++;
            }
            return count;
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity's enum also has Unknown, None, Any, Tex3D, Tex2DArray and CubeArray.
    /// </summary>
    public enum TextureDimension
    {
        Tex2D = 2,
        Cube = 4
    }
}
