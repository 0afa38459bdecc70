// Stand-in for UnityEngine.LineRenderer (Unity engine), written for this project: plain, holds its
// points; bounds are the box around the points.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private bool m_UseWorldSpace = true;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                if (value < 0) value = 0;
                Array.Resize(ref m_Positions, value);
            }
        }

        /// <summary>Sets the first positions.Length points; positionCount stays as it is.</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }

        internal override bool GetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            if (m_Positions.Length == 0) return false;
            local = new Bounds(m_Positions[0], Vector3.zero);
            for (int i = 1; i < m_Positions.Length; i++) local.Encapsulate(m_Positions[i]);
            return true;
        }

        internal override bool LocalBoundsAreWorld { get { return m_UseWorldSpace; } }
    }
}
