// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine), written for this project: plain,
// holds its mesh, bones and blend shape weights; BakeMesh copies the mesh as it is (no skinning).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private List<float> m_BlendShapeWeights = new List<float>();
        [SerializeField] private SkinQuality m_Quality = SkinQuality.Auto;
        [SerializeField] private bool m_UpdateWhenOffscreen;
        [SerializeField] private bool m_SkinnedMotionVectors = true;
        [SerializeField] private bool m_HasLocalBounds;
        [SerializeField] private Bounds m_LocalBounds;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }

        public Transform rootBone
        {
            get { return m_RootBone; }
            set { m_RootBone = value; }
        }

        public SkinQuality quality
        {
            get { return m_Quality; }
            set { m_Quality = value; }
        }

        public bool updateWhenOffscreen
        {
            get { return m_UpdateWhenOffscreen; }
            set { m_UpdateWhenOffscreen = value; }
        }

        public bool skinnedMotionVectors
        {
            get { return m_SkinnedMotionVectors; }
            set { m_SkinnedMotionVectors = value; }
        }

        public new Bounds localBounds
        {
            get
            {
                Bounds b;
                GetLocalBounds(out b);
                return b;
            }
            set
            {
                m_LocalBounds = value;
                m_HasLocalBounds = true;
            }
        }

        internal override bool GetLocalBounds(out Bounds local)
        {
            if (m_HasLocalBounds)
            {
                local = m_LocalBounds;
                return true;
            }
            if (m_Mesh != null)
            {
                local = m_Mesh.bounds;
                return true;
            }
            local = default(Bounds);
            return false;
        }

        public float GetBlendShapeWeight(int index)
        {
            return index >= 0 && index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f;
        }

        public void SetBlendShapeWeight(int index, float value)
        {
            if (index < 0) return;
            while (m_BlendShapeWeights.Count <= index) m_BlendShapeWeights.Add(0f);
            m_BlendShapeWeights[index] = value;
        }

        /// <summary>Copies the shared mesh into mesh, unskinned.</summary>
        public void BakeMesh(Mesh mesh) { BakeMesh(mesh, false); }

        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) return;
            mesh.Clear();
            if (m_Mesh == null) return;
            mesh.vertices = m_Mesh.vertices;
            mesh.normals = m_Mesh.normals;
            mesh.tangents = m_Mesh.tangents;
            mesh.colors = m_Mesh.colors;
            mesh.uv = m_Mesh.uv;
            mesh.uv2 = m_Mesh.uv2;
            mesh.subMeshCount = m_Mesh.subMeshCount;
            for (int i = 0; i < m_Mesh.subMeshCount; i++) mesh.SetTriangles(m_Mesh.GetTriangles(i), i);
            mesh.RecalculateBounds();
        }
    }
}
