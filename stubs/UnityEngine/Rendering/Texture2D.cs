// Stand-in for UnityEngine.Texture2D (Unity engine), written for this project: keeps real pixel
// data (SetPixel/GetPixel, LoadImage/EncodeToPNG); Apply and ReadPixels do nothing.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        [SerializeField] private TextureFormat m_Format = TextureFormat.RGBA32;
        /// <summary>Bottom row first; made on first use.</summary>
        [SerializeField] private Color[] m_Pixels;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = Math.Max(width, 0);
            m_Height = Math.Max(height, 0);
            m_Format = textureFormat;
            m_MipmapCount = mipChain ? MipCount(m_Width, m_Height) : 1;
        }

        public TextureFormat format { get { return m_Format; } }

        public override int width
        {
            get { return m_Width; }
            set { throw new InvalidOperationException("Texture2D.width can't be set; use Reinitialize."); }
        }

        public override int height
        {
            get { return m_Height; }
            set { throw new InvalidOperationException("Texture2D.height can't be set; use Reinitialize."); }
        }

        private Color[] Pixels
        {
            get
            {
                int n = m_Width * m_Height;
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color[n];
                return m_Pixels;
            }
        }

        private int Wrap(int v, int size)
        {
            if (size <= 0) return 0;
            if (wrapMode == TextureWrapMode.Repeat)
            {
                v %= size;
                return v < 0 ? v + size : v;
            }
            return Mathf.Clamp(v, 0, size - 1);
        }

        // ---- pixels ----

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return default(Color);
            return Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }

        public void Apply() { }

        /// <summary>Reads from RenderTexture.active, which holds no pixels here: the texture keeps its own.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        // ---- encoding ----

        /// <summary>Reads a PNG (pixels too) or a JPEG (its size only: the pixels become gray).</summary>
        public bool LoadImage(byte[] data)
        {
            ImageCodec.Image image = ImageCodec.Decode(data);
            if (image == null) return false;
            m_Width = image.width;
            m_Height = image.height;
            m_Format = image.hasAlpha || image.pixels == null ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            m_MipmapCount = m_MipmapCount > 1 ? MipCount(m_Width, m_Height) : 1;
            if (image.pixels != null)
            {
                m_Pixels = image.pixels;
            }
            else
            {
                m_Pixels = new Color[m_Width * m_Height];
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.gray;
            }
            return true;
        }

        public byte[] EncodeToPNG() { return ImageCodec.EncodePng(m_Width, m_Height, Pixels); }

        /// <summary>Gives PNG bytes: no JPEG encoder here, and LoadImage reads them back the same way.</summary>
        public byte[] EncodeToJPG() { return EncodeToPNG(); }

        public byte[] EncodeToJPG(int quality) { return EncodeToPNG(); }
    }
}
