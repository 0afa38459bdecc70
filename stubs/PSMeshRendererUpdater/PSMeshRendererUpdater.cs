// Stand-in for PSMeshRendererUpdater (a particle effect asset's component), written for this
// project: plain, the effect is not drawn; it keeps the objects it was put on, and once disposed it
// stops its particle systems and destroys itself when its fade-out time has passed.
using System.Collections.Generic;
using UnityEngine;

public class PSMeshRendererUpdater : MonoBehaviour
{
    public float FadeoutTime = 1.5f;

    private readonly List<GameObject> m_MeshObjects = new List<GameObject>();

    public bool IsActive { get; private set; } = true;

    public IReadOnlyList<GameObject> MeshObjects { get { return m_MeshObjects; } }

    public void UpdateMeshEffect(List<GameObject> meshObjects)
    {
        m_MeshObjects.Clear();
        if (meshObjects != null) m_MeshObjects.AddRange(meshObjects);
    }

    public void Dispose()
    {
        if (!IsActive) return;
        IsActive = false;
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) ps.Stop();
        Destroy(gameObject, FadeoutTime);
    }
}
