// Stand-in for UnityEngine.Graphics and GL (Unity engine), written for this project: plain, these
// draw nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static RenderTexture activeRenderTexture { get { return RenderTexture.active; } }

        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }

        public static void CopyTexture(Texture src, Texture dst) { }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }

        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        private static int s_Depth;

        public static bool sRGBWrite { get; set; }

        public static bool invertCulling { get; set; }

        public static bool wireframe { get; set; }

        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() { s_Depth++; }

        public static void PopMatrix()
        {
            if (s_Depth > 0) s_Depth--;
        }

        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void LoadPixelMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Color(Color c) { }
        public static void TexCoord(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Viewport(Rect pixelRect) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Flush() { }
        public static void IssuePluginEvent(System.IntPtr callback, int eventID) { }
    }
}
