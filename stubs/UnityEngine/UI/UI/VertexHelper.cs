// Stand-in for UnityEngine.UI.VertexHelper (Unity UI package), written for this project: the
// vertices and triangles a Graphic fills in OnPopulateMesh; nothing is drawn from them.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();
        private readonly List<Color> m_Colors = new List<Color>();
        private readonly List<Vector2> m_Uv0S = new List<Vector2>();
        private readonly List<int> m_Indices = new List<int>();

        public void Clear()
        {
            m_Positions.Clear();
            m_Colors.Clear();
            m_Uv0S.Clear();
            m_Indices.Clear();
        }

        internal void AddVert(Vector3 position, Color color, Vector2 uv0)
        {
            m_Positions.Add(position);
            m_Colors.Add(color);
            m_Uv0S.Add(uv0);
        }

        internal void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }
    }
}
