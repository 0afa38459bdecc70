// Stand-in for PSMeshRendererUpdater (a particle effect asset's component), written for this
// project: plain, the effect is not drawn; once disposed it stops its particle systems and destroys
// itself when its fade-out time has passed.
using System.Collections.Generic;
using UnityEngine;

public class PSMeshRendererUpdater : MonoBehaviour
{
    private const float FadeoutTime = 1.5f;

    private bool m_Active = true;

    public void UpdateMeshEffect(List<GameObject> meshObjects)
    {
    }

    public void Dispose()
    {
        if (!m_Active) return;
        m_Active = false;
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>()) ps.Stop();
        Destroy(gameObject, FadeoutTime);
    }
}
