// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro package), written for this project: plain, the
// TextMesh Pro text shown on a UI canvas.
using UnityEngine;

namespace TMPro
{
    [DisallowMultipleComponent]
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
