// Stand-in for UnityEngine.LineRenderer (Unity engine), written for this project: plain, holds its
// points and look; bounds are the box around the points.
using System;

namespace UnityEngine
{
    public enum LineAlignment
    {
        View = 0,
        TransformZ = 1
    }

    public enum LineTextureMode
    {
        Stretch = 0,
        Tile = 1,
        DistributePerSegment = 2,
        RepeatPerSegment = 3
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[0];
        [SerializeField] private bool m_UseWorldSpace = true;
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;
        [SerializeField] private float m_WidthMultiplier = 1f;
        [SerializeField] private AnimationCurve m_WidthCurve = AnimationCurve.Constant(0f, 1f, 1f);
        [SerializeField] private Color m_StartColor = Color.white;
        [SerializeField] private Color m_EndColor = Color.white;
        [SerializeField] private int m_NumCapVertices;
        [SerializeField] private int m_NumCornerVertices;
        [SerializeField] private LineAlignment m_Alignment = LineAlignment.View;
        [SerializeField] private LineTextureMode m_TextureMode = LineTextureMode.Stretch;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                if (value < 0) value = 0;
                Array.Resize(ref m_Positions, value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) throw new IndexOutOfRangeException("LineRenderer.SetPosition index out of bounds");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) throw new IndexOutOfRangeException("LineRenderer.GetPosition index out of bounds");
            return m_Positions[index];
        }

        /// <summary>Sets the first positions.Length points; positionCount stays as it is.</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, m_Positions, Math.Min(positions.Length, m_Positions.Length));
        }

        public int GetPositions(Vector3[] positions)
        {
            if (positions == null) return 0;
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }

        public bool useWorldSpace
        {
            get { return m_UseWorldSpace; }
            set { m_UseWorldSpace = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public float startWidth
        {
            get { return m_StartWidth; }
            set { m_StartWidth = value; }
        }

        public float endWidth
        {
            get { return m_EndWidth; }
            set { m_EndWidth = value; }
        }

        public float widthMultiplier
        {
            get { return m_WidthMultiplier; }
            set { m_WidthMultiplier = value; }
        }

        public AnimationCurve widthCurve
        {
            get { return m_WidthCurve; }
            set { m_WidthCurve = value; }
        }

        public Color startColor
        {
            get { return m_StartColor; }
            set { m_StartColor = value; }
        }

        public Color endColor
        {
            get { return m_EndColor; }
            set { m_EndColor = value; }
        }

        public int numCapVertices
        {
            get { return m_NumCapVertices; }
            set { m_NumCapVertices = value; }
        }

        public int numCornerVertices
        {
            get { return m_NumCornerVertices; }
            set { m_NumCornerVertices = value; }
        }

        public LineAlignment alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public LineTextureMode textureMode
        {
            get { return m_TextureMode; }
            set { m_TextureMode = value; }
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
