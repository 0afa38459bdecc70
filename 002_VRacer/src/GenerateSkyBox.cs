/*
 * BackgroundObject only marks scenery. GenerateSkyBox renders the marked objects from the view
 * position into a cube render texture and shows it on a large sphere. It then hides the originals
 * and keeps the sphere centred on the view each frame, which gives a baked backdrop.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BackgroundObject : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

public class GenerateSkyBox : MonoBehaviour
{
    /// <summary>
    /// Holds a layer index from 0 to 31, not a bit mask; it is shifted into a mask for the capture
    /// camera.
    /// </summary>
    public int cullingMask;
    private RenderTexture _sky;
    public Material mat;
    private MeshRenderer mr;
    public Camera currentView;

    /// <summary>
    /// The context menu entry lets the bake run again from the inspector.
    /// </summary>
    [ContextMenu("GEnerate")]
    void Start()
    {
        var objects = FindObjectsOfType<BackgroundObject>();
        foreach (var o in objects)
            o.gameObject.layer = cullingMask;
        if (currentView == null)
            currentView = Camera.main;
        var c = new GameObject("tmp").AddComponent<Camera>();
        c.farClipPlane = 5000;
        c.transform.position = currentView.transform.position;
        c.cullingMask = 1 << cullingMask;

        _sky = new RenderTexture(2048, 2048, 16);
        _sky.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        c.RenderToCubemap(_sky);
        Destroy(c.gameObject);
        mr = GameObject.CreatePrimitive(PrimitiveType.Sphere).GetComponent<MeshRenderer>();
        mr.transform.localScale = 1000 * Vector3.one;
        mr.sharedMaterial = mat;
        mat.SetTexture("_MainTex", _sky);
        foreach (var o in objects)
            o.gameObject.SetActive(false);
    }

    void LateUpdate()
    {
        mr.transform.position = currentView.transform.position;
    }
}
