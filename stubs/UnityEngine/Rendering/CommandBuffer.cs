// Stand-in for UnityEngine.Rendering.CommandBuffer (Unity engine), written for this project: plain,
// its commands do nothing; executing it draws nothing.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        RenderTexture = -2,
        BindableTexture = -1,
        CurrentActive = 1
    }

    /// <summary>A render target: a texture or a built-in target.</summary>
    public struct RenderTargetIdentifier
    {
        internal BuiltinRenderTextureType m_Type;
        internal Texture m_Texture;

        /// <summary>
        /// These constructors are internal here; Unity's RenderTargetIdentifier has public
        /// constructors from a built-in type and from a texture.
        /// </summary>
        internal RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            m_Type = type;
            m_Texture = null;
        }

        internal RenderTargetIdentifier(Texture tex)
        {
            m_Type = tex is UnityEngine.RenderTexture ? BuiltinRenderTextureType.RenderTexture : BuiltinRenderTextureType.BindableTexture;
            m_Texture = tex;
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "Unnamed command buffer";

        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { }
        public void Blit(Texture source, RenderTargetIdentifier dest) { }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { }
    }
}
