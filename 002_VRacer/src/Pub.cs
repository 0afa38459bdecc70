/*
 * An ad surface whose quad UVs can be remapped into a rectangle of an ad atlas, with an ad index
 * and aspect ratio as inspector settings.
 */
using UnityEngine;

public class Pub : MonoBehaviour
{
    [Header("if >0, point to a specific ad, otherwise random")]
    public int pubIndex = -1;
    [Header("Indicate proper ratio here to help pub renderer select appropriate random ad")]
    public int ratio = 2;

    [Tooltip("When remapping, original mapping of the quad should be from 0 to 1")]
    public bool remapUv = true;

    /// <summary>
    /// Maps each UV, assumed to lie in 0 to 1, into the rectangle. For the rectangle (0.5, 0, 0.25,
    /// 0.5), u = 1 becomes x = 0.75, or 0.5 when flipped.
    /// </summary>
    public void Remap(Rect rect, bool flipX = false)
    {
        if (!remapUv)
            return;

        Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
        //If we don't instantiate, the bakery script will remove the triangles and textures issue will remain.
        mesh = Instantiate(mesh);
        var uv = mesh.uv;
        Vector2 boundMin, boundMax;
        boundMin = boundMax = uv[0];

        for (int i = 0; i < uv.Length; i++)
        {
            boundMin = Vector2.Min(boundMin, uv[i]);
            boundMax = Vector2.Max(boundMax, uv[i]);

            uv[i] = new Vector2(rect.xMin + rect.width * (flipX ? 1 - uv[i].x : uv[i].x), rect.yMin + rect.height *uv[i].y);
        }

        mesh.uv = uv;
        // Only the copy is changed, so the shared mesh asset stays untouched. Each call creates
        // another copy.
        GetComponent<MeshFilter>().sharedMesh = mesh;
    }

    [ContextMenu("RemapNow")]
    void RemapNow()
    {
        var pub = FindObjectOfType<PubRenderer>(true);
        if(pub == null)
        {
            Debug.LogError("Can't find pub renderer object");
            return;
        }

        // MeshFilter.mesh returns a mesh instance for this object, so the edit does not reach the
        // shared asset.
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        var uv = mesh.uv;
        Vector2 boundMin, boundMax;
        boundMin = boundMax = uv[0];

        for (int i = 0; i < uv.Length; i++)
        {
            boundMin = Vector2.Min(boundMin, uv[i]);
            boundMax = Vector2.Max(boundMax, uv[i]);          
        }

        var size = boundMax - boundMin;
        var rect = pub.GetRandomAdRect(ratio);

        for(int i = 0; i < uv.Length; i ++)
        {
            var ncoord = uv[i] - boundMin;

            ncoord.x /= size.x;
            ncoord.y /= size.y;

            uv[i] = new Vector2(rect.xMin + rect.width * ncoord.x, rect.yMin + rect.height * ncoord.y);
        }

        mesh.uv = uv;
    }

    /// <summary>
    /// Logs each UV pair as "x,y" for inspection.
    /// </summary>
    void DebugUV()
    {
        var uv = GetComponent<MeshFilter>().mesh.uv;
        for(int i = 0; i < uv.Length; i ++)
        {
            Debug.Log(uv[i].x.ToString() + "," + uv[i].y.ToString());
        }
    }
}
