// Stand-in for UnityEngine.Texture2D (Unity engine), written for this project: keeps real pixel
// data (SetPixel/GetPixel, LoadImage/EncodeToPNG); Apply, ReadPixels and compression do nothing.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private static Texture2D s_White, s_Black, s_Gray, s_Red;

        [SerializeField] private TextureFormat m_Format = TextureFormat.RGBA32;
        /// <summary>Bottom row first; made on first use.</summary>
        [SerializeField] private Color[] m_Pixels;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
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

        public static Texture2D whiteTexture { get { return Solid(ref s_White, "UnityWhite", Color.white); } }
        public static Texture2D blackTexture { get { return Solid(ref s_Black, "UnityBlack", Color.black); } }
        public static Texture2D grayTexture { get { return Solid(ref s_Gray, "UnityGray", Color.gray); } }
        public static Texture2D redTexture { get { return Solid(ref s_Red, "UnityRed", Color.red); } }

        private static Texture2D Solid(ref Texture2D cache, string name, Color c)
        {
            if (cache == null)
            {
                cache = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
                Color[] pixels = new Color[16];
                for (int i = 0; i < 16; i++) pixels[i] = c;
                cache.m_Pixels = pixels;
            }
            return cache;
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

        public Color GetPixel(int x, int y, int mipLevel) { return GetPixel(x, y); }

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return default(Color);
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(a, b, ty);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }

        public void SetPixel(int x, int y, Color color, int mipLevel) { SetPixel(x, y, color); }

        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }

        public Color[] GetPixels(int miplevel) { return GetPixels(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException("colors");
            if (colors.Length != m_Width * m_Height) throw new ArgumentException("Array size must be width * height.");
            Array.Copy(colors, Pixels, colors.Length);
        }

        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
            }
        }

        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Reads from RenderTexture.active, which holds no pixels here: the texture keeps its own.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, m_Format, m_MipmapCount > 1); }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = Math.Max(width, 0);
            m_Height = Math.Max(height, 0);
            m_Format = format;
            m_MipmapCount = hasMipMap ? MipCount(m_Width, m_Height) : 1;
            m_Pixels = null;
            return true;
        }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { return Reinitialize(width, height, format, hasMipMap); }

        public void Compress(bool highQuality) { }

        // ---- encoding ----

        /// <summary>Reads a PNG (pixels too) or a JPEG (its size only: the pixels become gray).</summary>
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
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
