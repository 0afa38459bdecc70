// Stand-in for UnityEngine.MeshCollider (Unity engine), written for this project: the triangles of
// its mesh placed by the Transform (changes to the mesh are seen at once). A new one takes the
// mesh of the object's MeshFilter, as the engine does.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        private bool m_MeshChosen;

        public Mesh sharedMesh
        {
            get
            {
                ChooseMesh();
                return m_Mesh;
            }
            set
            {
                m_MeshChosen = true;
                m_Mesh = value;
            }
        }

        private void ChooseMesh()
        {
            if (m_MeshChosen || m_GameObject == null) return;
            m_MeshChosen = true;
            if (m_Mesh != null) return;
            MeshFilter mf = (MeshFilter)m_GameObject.GetComponent(typeof(MeshFilter));
            if (mf != null) m_Mesh = mf.sharedMesh;
        }

        internal override bool GetShape(out PhysicsShape shape)
        {
            shape = default(PhysicsShape);
            ChooseMesh();
            Mesh mesh = m_Mesh;
            if (mesh == null) return false;
            MeshTree tree = mesh.Tree();
            if (tree.IsEmpty) return false;
            return PhysicsShape.Mesh(tree, transform.localToWorldMatrix, out shape);
        }
    }
}
