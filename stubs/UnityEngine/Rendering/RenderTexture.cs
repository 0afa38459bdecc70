// Stand-in for UnityEngine.RenderTexture, RenderTextureDescriptor and their enums (Unity engine),
// written for this project: plain, holds its values; nothing is drawn into it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        ARGB2101010 = 8,
        DefaultHDR = 9,
        ARGB64 = 10,
        ARGBFloat = 11,
        RGFloat = 12,
        RGHalf = 13,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        ARGBInt = 17,
        RGInt = 18,
        RInt = 19,
        BGRA32 = 20,
        RGB111110Float = 22,
        RG32 = 23,
        RGBAUShort = 24,
        RG16 = 25,
        R16 = 28
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int mipCount { get; set; }
        public int depthBufferBits { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public Rendering.TextureDimension dimension { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }

        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
            volumeDepth = 1;
            mipCount = -1;
            dimension = Rendering.TextureDimension.Tex2D;
            sRGB = true;
            useMipMap = false;
            autoGenerateMips = true;
            enableRandomWrite = false;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        [SerializeField] private int m_Depth;
        [SerializeField] private RenderTextureFormat m_Format = RenderTextureFormat.Default;
        [SerializeField] private int m_AntiAliasing = 1;
        [SerializeField] private bool m_UseMipMap;
        [SerializeField] private bool m_AutoGenerateMips = true;
        [SerializeField] private bool m_SRGB = true;
        [SerializeField] private bool m_EnableRandomWrite;
        [SerializeField] private int m_VolumeDepth = 1;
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

        public RenderTexture(RenderTextureDescriptor desc)
        {
            descriptor = desc;
        }

        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.descriptor) { }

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

        public int depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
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
            set
            {
                m_UseMipMap = value;
                m_MipmapCount = value ? MipCount(m_Width, m_Height) : 1;
            }
        }

        public bool autoGenerateMips
        {
            get { return m_AutoGenerateMips; }
            set { m_AutoGenerateMips = value; }
        }

        public bool sRGB { get { return m_SRGB; } }

        public bool enableRandomWrite
        {
            get { return m_EnableRandomWrite; }
            set { m_EnableRandomWrite = value; }
        }

        public int volumeDepth
        {
            get { return m_VolumeDepth; }
            set { m_VolumeDepth = value; }
        }

        public RenderTextureDescriptor descriptor
        {
            get
            {
                RenderTextureDescriptor d = new RenderTextureDescriptor(m_Width, m_Height, m_Format, m_Depth);
                d.msaaSamples = m_AntiAliasing;
                d.dimension = dimension;
                d.sRGB = m_SRGB;
                d.useMipMap = m_UseMipMap;
                d.autoGenerateMips = m_AutoGenerateMips;
                d.enableRandomWrite = m_EnableRandomWrite;
                d.volumeDepth = m_VolumeDepth;
                return d;
            }
            set
            {
                m_Width = value.width;
                m_Height = value.height;
                m_Depth = value.depthBufferBits;
                m_Format = value.colorFormat;
                m_AntiAliasing = Math.Max(1, value.msaaSamples);
                dimension = value.dimension == Rendering.TextureDimension.None ? Rendering.TextureDimension.Tex2D : value.dimension;
                m_SRGB = value.sRGB;
                useMipMap = value.useMipMap;
                m_AutoGenerateMips = value.autoGenerateMips;
                m_EnableRandomWrite = value.enableRandomWrite;
                m_VolumeDepth = Math.Max(1, value.volumeDepth);
            }
        }

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release() { m_Created = false; }

        public bool IsCreated() { return m_Created; }

        public void DiscardContents() { }

        public void MarkRestoreExpected() { }

        // ---- temporaries ----

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return GetTemporary(width, height, depthBuffer, format, readWrite, 1);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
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

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            RenderTexture rt = GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat,
                desc.sRGB ? RenderTextureReadWrite.Default : RenderTextureReadWrite.Linear, desc.msaaSamples);
            rt.descriptor = desc;
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || temp.m_InPool) return;
            if (active == temp) active = null;
            lock (s_Pool)
            {
                temp.m_InPool = true;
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
