// Stand-in for UnityEngine.Graphics and GL (Unity engine), written for this project: plain, these
// draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static class GL
    {
        public const int LINES = 1;

        private static int s_Depth;

        /// <summary>
        /// Only a depth count is kept and no matrix is saved, unlike Unity, which saves the current
        /// matrices for PopMatrix to restore.
        /// </summary>
        public static void PushMatrix() { s_Depth++; }

        public static void PopMatrix()
        {
            if (s_Depth > 0) s_Depth--;
        }

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
    }
}
