// Stand-in for UnityEngine.Rendering.CommandBuffer (Unity engine), written for this project: plain,
// counts the commands it is given; executing it draws nothing.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        PropertyName = -4,
        BufferPtr = -3,
        RenderTexture = -2,
        BindableTexture = -1,
        None = 0,
        CurrentActive = 1,
        CameraTarget = 2,
        Depth = 3,
        DepthNormals = 4
    }

    /// <summary>A render target: a texture, a built-in target or a shader property id.</summary>
    public struct RenderTargetIdentifier
    {
        internal BuiltinRenderTextureType m_Type;
        internal int m_NameID;
        internal Texture m_Texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_Type = type;
            m_NameID = 0;
            m_Texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            m_Type = BuiltinRenderTextureType.PropertyName;
            m_NameID = nameID;
            m_Texture = null;
        }

        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }

        public RenderTargetIdentifier(Texture tex)
        {
            m_Type = tex is UnityEngine.RenderTexture ? BuiltinRenderTextureType.RenderTexture : BuiltinRenderTextureType.BindableTexture;
            m_NameID = 0;
            m_Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
        public static implicit operator RenderTargetIdentifier(string name) { return new RenderTargetIdentifier(name); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    public class CommandBuffer : System.IDisposable
    {
        public string name { get; set; } = "Unnamed command buffer";

        /// <summary>How many commands were added since the last Clear.</summary>
        public int sizeInBytes { get; private set; }

        private void Add() { sizeInBytes += 16; }

        public void Clear() { sizeInBytes = 0; }

        public void Release() { Clear(); }

        public void Dispose() { Clear(); }

        public void SetRenderTarget(RenderTargetIdentifier rt) { Add(); }
        public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel) { Add(); }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { Add(); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { Add(); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { Add(); }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { Add(); }
        public void SetViewMatrix(Matrix4x4 view) { Add(); }
        public void SetProjectionMatrix(Matrix4x4 proj) { Add(); }
        public void SetViewport(Rect pixelRect) { Add(); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { Add(); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) { Add(); }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { Add(); }
        public void DrawRenderer(Renderer renderer, Material material) { Add(); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { Add(); }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { Add(); }
        public void Blit(Texture source, RenderTargetIdentifier dest) { Add(); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { Add(); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass) { Add(); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { Add(); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { Add(); }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) { Add(); }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { Add(); }
        public void ReleaseTemporaryRT(int nameID) { Add(); }
        public void SetGlobalFloat(string name, float value) { Add(); }
        public void SetGlobalFloat(int nameID, float value) { Add(); }
        public void SetGlobalVector(string name, Vector4 value) { Add(); }
        public void SetGlobalVector(int nameID, Vector4 value) { Add(); }
        public void SetGlobalColor(string name, Color value) { Add(); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { Add(); }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { Add(); }
        public void SetGlobalMatrix(string name, Matrix4x4 value) { Add(); }
        public void EnableShaderKeyword(string keyword) { Add(); }
        public void DisableShaderKeyword(string keyword) { Add(); }
    }
}
