// Stand-in for TMPro.TMP_FontAsset (TextMesh Pro package), written for this project: plain, a font
// asset known by its name.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
