/*
 * Builds an ad atlas: a square RenderTexture into which each ad camera's content is drawn at that
 * camera's viewport rect, and every Pub mesh on the track is remapped to a region of it. OnEnable
 * chooses the mode. In animation-texture mode it only remaps pubs onto the shared animated
 * material and destroys its own GameObject. Otherwise it creates the texture, moves each ad
 * camera's scene into its rect in front of the render camera, and builds a colored background quad
 * per rect. Update then redraws the atlas every few frames, and OnDisable destroys what OnEnable
 * created.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

public class PubRenderer : MonoBehaviour
{
    public bool hgp;
    public bool enableRendering = true;
    public Camera renderCamera;
    public List<Camera> adCameras;
    public Material template;
    public Shader shader;
    public Material backgroundMaterial;
    public bool debug;
    public int renderTextureSize = 1024;
    public bool useEmission = true;
    public bool renderWithCommandBuffer = true;
    public bool packAdsInSingleDrawcall = true;

    private List<Material> _materials = new List<Material>();
    [SerializeField] RenderTexture _rt;
    private MeshFilter _background;

    int _index;
    private Transform _combined;

    public Material pubAnimation;
    public bool useAnimationTexture = true;

    /// <summary>
    /// Frames between atlas refreshes; _count counts down from it, so a value of 4 redraws on every
    /// fourth Update.
    /// </summary>
    private int refreshStep = 4;
    int _count;
    int cmdBufferCount = 1000;

    List<MeshFilter> _cmdBufferList;

    /// <summary>
    /// An out-of-range index, such as -1 with three cameras, is replaced by a random index from 0
    /// to 2. The modulo then keeps it in range, so adCameras must not be empty.
    /// </summary>
    public Rect GetRect(int index)
    {
        if (index<0 ||index>=adCameras.Count)
        {
            index = Random.Range(0, adCameras.Count);
        }
        return adCameras[index % adCameras.Count].rect;
    }

    /// <summary>
    /// Runs over every Pub in the scene and sets its material. Unless hgp is set, it also remaps
    /// each pub to an ad rect. With packAdsInSingleDrawcall, it then merges all pub meshes into one
    /// batch and hides the originals.
    /// </summary>
    void RemapAddsOnTrack()
    {
        Pub[] pubs = FindObjectsOfType<Pub>();
        var meshFilters = new MeshFilter[pubs.Length];
        _index = Random.Range(0, adCameras.Count);
        for (int i = 0; i < pubs.Length; i++)
        {

            Pub pub = pubs[i];
            var renderer = pub.GetComponent<MeshRenderer>();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            // Without the animation material, the pub's own shared material gets the atlas as both
            // main and emission texture, which changes every renderer that shares that material.
            if (useAnimationTexture) renderer.sharedMaterial = pubAnimation; else
            {
                var mat = renderer.sharedMaterial;
                mat.mainTexture = _rt;
                mat.SetTexture("_EmissionMap",_rt);
            }
            
            meshFilters[i] = pub.GetComponent<MeshFilter>();
            if (!hgp)
            {
                // A negative pubIndex means the pub has no fixed ad, so the loop looks for a
                // camera rect whose width/height ratio is within 0.1 of pub.ratio. It checks at
                // most 10 rects, starting at the rotating _index. For example, with ratios [1, 2,
                // 4], a start of 0 and pub.ratio 2, the first rect fails (difference 1) and the
                // second matches. If nothing matches, the last rect checked is used.
                if (pub.pubIndex<0)
                {
                    Rect r = new Rect();
                    float ratio = 1f;
                    int i2 = 10;
                    int index = _index;
                    do
                    {
                        r = adCameras[index].rect;
                        ratio = r.width / r.height;
                        index = (index + 1) % adCameras.Count;
                        i2--;
                    } while (i2>0 && Mathf.Abs(ratio - pub.ratio) > .1f);
                    pub.Remap(r, false);    
                } else pub.Remap(GetRect(pub.pubIndex), false);                
            }

            // Advancing the start index per pub spreads consecutive pubs over different ads.
            _index = (_index + 1) % adCameras.Count;
        }

        // Combine runs after the loop, so the merged meshes use the materials set above. The batch
        // is parented under the last child of the TrackVisibility object, which is found even when
        // inactive. The original renderers are then disabled so each pub is not drawn twice.
        if (packAdsInSingleDrawcall)
        {
            var batch = new BatchMesh();
            _combined = batch.Root;
            var track = FindObjectOfType<TrackVisibility>(true).transform;
            _combined.transform.SetParent(track.GetChild(track.childCount - 1));
            batch.Combine(meshFilters);
            _combined.name = "AdsCombined " + name;
            
            foreach (var pub in pubs)
            {
                pub.GetComponent<MeshRenderer>().enabled = false;
            }    
        }
    }

    void OnEnable()
    {
        // hgp forces the animation-texture, single-draw-call path.
        if (hgp)
        {
            useAnimationTexture = true;
            packAdsInSingleDrawcall = true;
        }
        // This mode needs no atlas, so after remapping, the component disables itself and removes
        // its object. OnDisable then finds no _background and frees nothing.
        if (useAnimationTexture)
        {
            RemapAddsOnTrack();
            enabled = false;
            Destroy(gameObject);
            return;
        }
        // Resetting to the identity means child objects placed under this transform are positioned
        // in world coordinates.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        _rt = new RenderTexture(renderTextureSize,renderTextureSize,24);
        // The render camera is disabled right after getting its target, so the texture is drawn
        // only when Update calls Render or renderCamera.Render.
        renderCamera.targetTexture = _rt;
        CleanupCamera(renderCamera);

        RemapAddsOnTrack();
        
        _background = new GameObject("Background").AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        _background.sharedMesh = mesh;
        _background.transform.SetParent(transform);
        
        var verts = new Vector3[adCameras.Count * 4];
        Color[] colors = new Color[adCameras.Count * 4];
        var triangles = new int[adCameras.Count * 6];
        int idx = 0, layer;
        // Two triangles per camera quad: (0,1,2) and (0,2,3) over its four corner vertices.
        for (int i = 0; i < adCameras.Count; i++)
        {
            triangles[idx++] = i * 4 + 0;
            triangles[idx++] = i * 4 + 1;
            triangles[idx++] = i * 4 + 2;
            triangles[idx++] = i * 4 + 0;
            triangles[idx++] = i * 4 + 2;
            triangles[idx++] = i * 4 + 3;
        }

        idx = 0;
        layer = 0;
        foreach (var cam in adCameras)
        {
            // Each ad camera is turned off, because its view now reaches the atlas through the
            // render camera rather than its own render.
            cam.gameObject.SetActive(false);
            // The rect center minus 0.5 places the quad in a unit square centered on the origin.
            // For example, rect (0,0,0.5,0.5) has center (0.25,0.25), giving offset
            // (-0.25,-0.25,0).
            Vector3 offset = new Vector3(cam.rect.center.x - .5f, cam.rect.center.y - .5f, 0);
            var root = cam.transform.parent;

            // An orthographic camera sees a height of 2×orthographicSize, so this scale maps that
            // height to rect.height. For example, a rect height of 0.5 with orthographicSize 5
            // gives scale 0.05. Scaling comes before the translate, so the camera position read
            // next already reflects it.
            root.localScale = .5f * cam.rect.height / cam.orthographicSize * Vector3.one;
            
            root.Translate(offset-cam.transform.position);
            
            for (int i = 0; i < 4; i++)
            {
                // Each quad's four vertices take the camera's background color, which the
                // background material can use as vertex color.
                colors[idx * 4 + i] = cam.backgroundColor;
            }
            // Corners in order: top-right, bottom-right, bottom-left, top-left, matching the
            // triangle indices above.
            verts[idx * 4 + 0] = offset + new Vector3(cam.rect.width / 2f, cam.rect.height / 2f, 0);
            verts[idx * 4 + 1] = offset + new Vector3(cam.rect.width / 2f, -cam.rect.height / 2f, 0);
            verts[idx * 4 + 2] = offset + new Vector3(-cam.rect.width / 2f, -cam.rect.height / 2f, 0);
            verts[idx * 4 + 3] = offset + new Vector3(-cam.rect.width / 2f, cam.rect.height / 2f, 0);
            idx++;

            // The camera is detached so later changes to the root do not move it, and its scale is
            // reset after the root was scaled.
            cam.transform.SetParent(null);
            cam.transform.localScale = Vector3.one;

            // One material clone per camera is shared by every renderer under that root. Each
            // clone is kept in _materials so OnDisable can destroy it.
            var mat = Material.Instantiate(template);
            mat.shader = shader;
            foreach (var r1 in root.GetComponentsInChildren<Renderer>())
            {
                // The background ends up on the layer of the last renderer visited, or layer 0 if
                // no root had renderers.
                layer = r1.gameObject.layer;
                r1.sharedMaterial = mat;
            }

            // _Limits gives the shader the camera's rect as (xMin, yMin, xMax, yMax) in atlas
            // space.
            var limits = new Vector4(cam.rect.xMin, cam.rect.yMin, cam.rect.xMax, cam.rect.yMax);
            mat.SetVector("_Limits", limits);
            _materials.Add(mat);
        }

        mesh.vertices = verts;
        mesh.colors = colors;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        _background.gameObject.AddComponent<MeshRenderer>().sharedMaterial = backgroundMaterial;
        // Placed at z = 5 in this object's space.
        _background.transform.position = new Vector3(0,0,5);
        _background.gameObject.layer = layer;
    }
    
    void Update()
    {
        // _count starts at 0, so the first Update already renders.
        _count--;

        if (_count <= 0 && enableRendering)
        {
            _count = refreshStep;
            if (renderWithCommandBuffer)
            {
                Render();
            }
            else renderCamera.Render();
        }
    }
    
    void OnDisable()
    {
        // _background exists only after the atlas path of OnEnable, so this guards every destroy
        // below.
        if (_background)
        {
            Destroy(_background.sharedMesh);
            Destroy(_background.gameObject);    
            Destroy(_rt);
            foreach (var mat in _materials)
            {
                Destroy(mat);
            }
            _materials.Clear();

            if (_combined != null)
            {
                var meshes = _combined.GetComponentsInChildren<MeshFilter>();
                foreach (var mesh in meshes)
                {
                    Destroy(mesh.sharedMesh);
                }
                Destroy(_combined.gameObject);
            }
        }
    }



    void Render()
    {
        // The draw list is built once on the first call. It holds child MeshFilters whose
        // renderers are enabled, sorted by descending z, so the farthest are drawn first. Children
        // added later are never drawn.
        if (_cmdBufferList == null)
        {
            _cmdBufferList = new List<MeshFilter>(GetComponentsInChildren<MeshFilter>());
            for (int i = 0; i < _cmdBufferList.Count; i++)
            {
                if (!_cmdBufferList[i].GetComponent<MeshRenderer>().enabled)
                {
                    _cmdBufferList.RemoveAt(i);
                    i--;
                }
            }
            _cmdBufferList.Sort((x, y) => y.transform.position.z.CompareTo(x.transform.position.z));
            cmdBufferCount = _cmdBufferList.Count;
        }
        // A new command buffer is recorded each refresh. It uses the render camera's view and
        // projection, draws the background first, then each listed mesh whose renderer is still
        // enabled.
        var cmd = new CommandBuffer();
        cmd.name = "Pubs";
        cmd.SetRenderTarget(renderCamera.targetTexture);
        cmd.SetViewProjectionMatrices(renderCamera.worldToCameraMatrix, renderCamera.projectionMatrix);
        
        
        cmd.DrawMesh(_background.sharedMesh, _background.transform.localToWorldMatrix, _background.GetComponent<MeshRenderer>().sharedMaterial);

        for (int i = 0; i < cmdBufferCount; i++)
        {
            var pub = _cmdBufferList[i];
            if (pub.GetComponent<MeshRenderer>().enabled)
                cmd.DrawMesh(pub.sharedMesh, pub.transform.localToWorldMatrix,
                    pub.GetComponent<MeshRenderer>().sharedMaterial);
        }
        
        Graphics.ExecuteCommandBuffer(cmd);
    }

    /// <summary>
    /// Merges many MeshFilters into one mesh per material, placed under a new root object.
    /// </summary>
    public class BatchMesh
    {
        Transform _root;
        public Transform Root => _root;

        private Dictionary<Material, List<CombineInstance>> combineHelper =
            new Dictionary<Material, List<CombineInstance>>();
        
        public BatchMesh()
        {
            _root = new GameObject("BatchRoot").transform;
        }

        /// <summary>
        /// Collects filters under root that are active, enabled and on the given lightmap index.
        /// Meshes that are not readable are logged and skipped, since CombineMeshes needs readable
        /// data.
        /// </summary>
        public MeshFilter[] PrepareBatchList(Transform root, int lightMapIndex = -1)
        {
            var meshRenderers = root.GetComponentsInChildren<MeshRenderer>();

            List<MeshFilter> meshFilterList = new List<MeshFilter>();
            foreach (var mesh1 in meshRenderers)
            {
                if (mesh1.gameObject.activeInHierarchy && mesh1.enabled && mesh1.lightmapIndex == lightMapIndex)
                {
                    var meshFilter = mesh1.GetComponent<MeshFilter>();
                    if (meshFilter.sharedMesh != null && !meshFilter.sharedMesh.isReadable)
                    {
                        Debug.LogError(mesh1.name + " has mesh with isReadable=false");
                        continue;
                    }
                    meshFilterList.Add(mesh1.GetComponent<MeshFilter>());
                }
            }
            return meshFilterList.ToArray();
        }

        /// <summary>
        /// Returns null for null or empty input. Submeshes are grouped by material. Lightmap and
        /// shadow settings come from the last renderer in the array, not from each one.
        /// </summary>
        public Transform Combine(MeshFilter[] meshFilters)
        {
            if (meshFilters == null || meshFilters.Length == 0) return null;
            int sharedLightmapIndex = -1;
            Vector4 sharedLightmapScaleOffset = Vector4.one;
            ShadowCastingMode sharedCastShadows = ShadowCastingMode.On;
            foreach (var meshFilter in meshFilters)
            {
                var renderer = meshFilter.GetComponent<Renderer>();
                sharedLightmapIndex = renderer.lightmapIndex;
                sharedLightmapScaleOffset = renderer.lightmapScaleOffset;
                ShadowCastingMode castShadows = renderer.shadowCastingMode;
                sharedCastShadows = castShadows;
                for (int i = 0; i < renderer.sharedMaterials.Length; i++)
                {
                    Material material = renderer.sharedMaterials[i];
                    if (material == null)
                    {
                        Debug.Log("missing material on " + renderer.name);
                        continue;
                    }

                    if (!combineHelper.ContainsKey(material))
                    {
                        combineHelper[material] = new List<CombineInstance>();
                    }

                    var ci = new CombineInstance
                    {
                        mesh = meshFilter.sharedMesh,
                        subMeshIndex = i,
                        transform = meshFilter.transform.localToWorldMatrix
                    };
                
                    combineHelper[material].Add(ci);

                }
            }
            
            var combinedRoot = new GameObject("Combined"+ ((sharedLightmapIndex>=0) ? sharedLightmapIndex.ToString():"")).transform;
            combinedRoot.SetParent(_root);

            foreach (var combine in combineHelper)
            {
                var t = new GameObject("Combined_" + combine.Key.name).transform;
                var mesh = new Mesh();
                // UInt32 indices let one combined mesh hold more than 65535 vertices.
                // CombineMeshes here merges all instances into one submesh and bakes each world
                // matrix into the vertices.
                mesh.indexFormat = IndexFormat.UInt32;
                mesh.CombineMeshes(combine.Value.ToArray(), true, true);
                mesh.RecalculateBounds();
                t.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                var renderer1 = t.gameObject.AddComponent<MeshRenderer>();
                renderer1.sharedMaterial = combine.Key;
                renderer1.shadowCastingMode = sharedCastShadows;
                renderer1.lightmapIndex = sharedLightmapIndex;
                renderer1.lightmapScaleOffset = sharedLightmapScaleOffset;
                t.SetParent(combinedRoot);
            }

        
            
            // Clearing the groups lets the same BatchMesh combine another set without mixing in
            // the old one.
            combineHelper.Clear();
            return combinedRoot;
        }
    }

    void OnGUI()
    {
        // Editor-only preview of the atlas, drawn at 512×512 in the top-left corner when debug is
        // set.
        if (_rt != null && debug && Application.isEditor)
        {
            GUI.DrawTexture(new Rect(0,0,512,512),_rt);
        }
    }

    private void CleanupCamera(Camera c, bool disable = true)
    {
        if (disable)
        {
            c.enabled = false;
        }
    }

    /// <summary>
    /// Same ratio search as for unassigned pubs, but it always starts from a new random camera and
    /// stores that start in _index.
    /// </summary>
    public Rect GetRandomAdRect(float pubRatio)
    {
        _index = UnityEngine.Random.Range(0, adCameras.Count);
        
        
        Rect r = new Rect();
        float ratio = 1f;
        int i2 = 10;
        int index = _index;

        do
        {
            r = adCameras[index].rect;
            ratio = r.width / r.height;
            index = (index + 1) % adCameras.Count;
            i2--;
        } while (i2>0 && Mathf.Abs(ratio - pubRatio) > .1f);
        return r;
    }
}
