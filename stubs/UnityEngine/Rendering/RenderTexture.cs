// Stand-in for UnityEngine.RenderTexture, RenderTextureDescriptor and their enums (Unity engine),
// written for this project: plain, holds its values; nothing is drawn into it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }

        internal RenderTextureDescriptor(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        [SerializeField] private int m_Depth;
        [SerializeField] private RenderTextureFormat m_Format = RenderTextureFormat.Default;
        [SerializeField] private int m_AntiAliasing = 1;
        [SerializeField] private bool m_UseMipMap;
        [SerializeField] private bool m_SRGB = true;
        private bool m_Created;
        private bool m_InPool;

        public static RenderTexture active { get; set; }

        private RenderTexture() { }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
            m_SRGB = readWrite != RenderTextureReadWrite.Linear;
        }

        public override int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public override int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public RenderTextureFormat format
        {
            get { return m_Format; }
            set { m_Format = value; }
        }

        public int antiAliasing
        {
            get { return m_AntiAliasing; }
            set { m_AntiAliasing = Math.Max(1, value); }
        }

        public bool useMipMap
        {
            get { return m_UseMipMap; }
            // This stub accepts the change at any time, while Unity refuses to change the mipmap
            // mode of a render texture that has already been created.
            set
            {
                m_UseMipMap = value;
                m_MipmapCount = value ? MipCount(m_Width, m_Height) : 1;
            }
        }

        /// <summary>
        /// Only sets a flag and always succeeds. Unity allocates the GPU texture here and can
        /// return false.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            return true;
        }

        // ---- temporaries ----

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        private static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
        {
            lock (s_Pool)
            {
                bool srgb = readWrite != RenderTextureReadWrite.Linear;
                for (int i = 0; i < s_Pool.Count; i++)
                {
                    RenderTexture rt = s_Pool[i];
                    if (rt == null)
                    {
                        s_Pool.RemoveAt(i--);
                        continue;
                    }
                    if (rt.m_Width == width && rt.m_Height == height && rt.m_Depth == depthBuffer && rt.m_Format == format
                        && rt.m_SRGB == srgb && rt.m_AntiAliasing == Math.Max(1, antiAliasing))
                    {
                        s_Pool.RemoveAt(i);
                        rt.m_InPool = false;
                        return rt;
                    }
                }
            }
            RenderTexture result = new RenderTexture(width, height, depthBuffer, format, readWrite);
            result.antiAliasing = antiAliasing;
            result.name = "TempBuffer " + width + "x" + height;
            result.Create();
            return result;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.m_InPool) return;
            if (active == temp) active = null;
            lock (s_Pool)
            {
                temp.m_InPool = true;
                // Pooled textures stay here until ResetAll, whereas Unity frees temporaries that
                // have gone unused for a few frames. This stub also pools any texture passed in,
                // including one made with new.
                s_Pool.Add(temp);
            }
        }

        internal static void ResetAll()
        {
            lock (s_Pool) s_Pool.Clear();
            active = null;
        }
    }
}
