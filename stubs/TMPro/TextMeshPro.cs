// Stand-in for TMPro.TextMeshPro (TextMesh Pro package), written for this project: plain, the
// TextMesh Pro text drawn in 3D by a MeshRenderer.
using UnityEngine;

namespace TMPro
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
    }
}
