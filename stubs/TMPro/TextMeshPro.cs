// Stand-in for TMPro.TextMeshPro (TextMesh Pro package), written for this project: plain, the
// TextMesh Pro text drawn in 3D by a MeshRenderer, which has the font's material.
using UnityEngine;

namespace TMPro
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        // as in the package, its renderer draws with the font's material (a blank one here)
        private void Awake()
        {
            MeshRenderer r = GetComponent<MeshRenderer>();
            if (r.sharedMaterial == null)
            {
                r.sharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
            }
        }
    }
}
