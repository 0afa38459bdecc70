// Stand-in for UnityEngine.MeshFilter (Unity engine), written for this project: holds the mesh;
// reading mesh gives the filter its own copy of the shared mesh, as the engine does.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private bool m_OwnsMesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = false;
            }
        }

        /// <summary>This filter's own mesh: a copy of the shared mesh made on first use (a new empty mesh when there is none).</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_OwnsMesh || m_Mesh == null)
                {
                    Mesh copy;
                    if (m_Mesh == null)
                    {
                        copy = new Mesh();
                    }
                    else
                    {
                        copy = Object.Instantiate(m_Mesh);
                        copy.name = m_Mesh.name + " Instance";
                    }
                    m_Mesh = copy;
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = true;
            }
        }
    }
}
