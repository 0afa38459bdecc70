// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine), written for this project: plain,
// no skinning; bounds are its own local bounds when it has them, else its mesh's box.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_HasLocalBounds;
        [SerializeField] private Bounds m_LocalBounds;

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
    }
}
