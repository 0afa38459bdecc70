// Stand-in for BakeryLightMesh of the Bakery GPU lightmapper (an editor asset for Unity), written
// for this project: plain, the light's colour only; nothing is baked.
using UnityEngine;

public class BakeryLightMesh : MonoBehaviour
{
    public Color color = Color.white;
}
