/*
 * Turns a loaded custom track into scene objects. Load keeps a private copy of the track, and its
 * segments drive everything else. Build resets this transform to identity and generates the
 * visible meshes through MeshPart, hidden road and border mesh colliders, a hidden band mesh and a
 * Track component. It then restores the transform and adds furniture and props. Unbuild removes
 * what Build put under its root and runs before every Build and on destroy. CreateMinimap instead
 * bakes the segments into one preview mesh and then destroys the segment objects, which leaves the
 * segment list empty for Build, Draw and Length.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using VRacer.DataModel;

namespace VRacer.TrackEditor
{
    public class CustomTrackRoot : MonoBehaviour
    {
        /// <summary>
        /// Private clone made by Load; Segments, Length, Draw, Build and GenerateFurniture all read
        /// it, so Load must run before any of them.
        /// </summary>
        private CustomTrackFormat _loadedTrack;

        public List<CustomSegmentBase> Segments => _loadedTrack.Segments;

        /// <summary>
        /// Parent of what Build creates; destroying it in Unbuild removes the renderers, colliders,
        /// band and start position together.
        /// </summary>
        private Transform _root;
        private Transform _furnitureRoot;
        /// <summary>
        /// The minimap mesh and its material copy are owned here and destroyed in OnDestroy.
        /// </summary>
        private Mesh _previewMesh;
        private Material _previewMaterial;

        public void Load(CustomTrackFormat track)
        {
            // Cloning leaves the caller's track untouched; PostLoad ties the copy to this
            // transform and RefreshSegments runs before any drawing or building.
            _loadedTrack = track.Clone();
            _loadedTrack.PostLoad(transform);
            _loadedTrack.RefreshSegments();
        }
        
        public void Draw()
        {
            // Each segment receives its index in the list.
            for (int i = 0; i < _loadedTrack.Segments.Count; i++)
                _loadedTrack.Segments[i].Draw(i);
        }
        
        private void OnDestroy()
        {
            if(_loadedTrack != null)
                _loadedTrack.Dispose();
            Destroy(_previewMaterial);
            Destroy(_previewMesh);
            Unbuild();
        }

        /// <summary>
        /// Each segment appends its vertices, UVs and triangle indices to the shared lists and
        /// receives the summed track Length.
        /// </summary>
        public void CreateMinimap(Material mat, bool animateFill = true)
        {
            List<Vector3> vList = new List<Vector3>();
            List<Vector2> uvList = new List<Vector2>();
            List<int> tList = new List<int>();

            foreach(CustomSegmentBase s in Segments)
                s.CreateMinimapGeometry(vList, uvList, tList, Length);
            
            _previewMesh = new Mesh();
            _previewMesh.SetVertices(vList);
            _previewMesh.SetUVs(0, uvList);
            _previewMesh.SetTriangles(tList, 0);
            _previewMesh.RecalculateBounds();
            GameObject o = new GameObject("preview");
            o.transform.SetParent(transform);
            // Centres the preview's bounds on this transform horizontally and puts its lowest
            // point at y = 0; e.g. bounds centre (5,2,-3) with min y 1 gives local position
            // (-5,-1,3).
            Vector3 p = - _previewMesh.bounds.center;
            p.y = -_previewMesh.bounds.min.y; 
            o.transform.localPosition = p;
            o.transform.localRotation = Quaternion.identity;
            o.transform.localScale = Vector3.one;
            o.AddComponent<MeshFilter>().sharedMesh = _previewMesh;
            // A material copy lets the _RollIn animation change only this preview, not the shared
            // material asset.
            _previewMaterial = Instantiate(mat);
            o.AddComponent<MeshRenderer>().sharedMaterial = _previewMaterial;
            o.layer = LayerMask.NameToLayer("UI");
            
            // Once their geometry is in the preview mesh the segment objects are destroyed; the
            // cleared list leaves Segments empty and Length zero from here on.
            for (int i = 0; i < _loadedTrack.Segments.Count; i++)
                Destroy(_loadedTrack.Segments[i].gameObject);
            _loadedTrack.Segments.Clear();

            if (animateFill)
            {
                // DOTween moves _RollIn from 0 to 1 over one second; without animation it is set
                // to 1 at once.
                _previewMaterial.SetFloat("_RollIn", 0f);
                _previewMaterial.DOFloat(1f, "_RollIn", 1f);
            }
            else
                _previewMaterial.SetFloat("_RollIn", 1f);
            
        }

        [ContextMenu("Build")]
        public void Build()
        {
            // Removes the previous build's root, mesh part meshes and furniture first.
            Unbuild();

            // Segment geometry is produced in world space, so the transform is reset to identity
            // while building and the saved local pose is restored afterwards, leaving the
            // generated objects in this transform's local frame.
            Vector3 scale = transform.localScale;
            Vector3 pos = transform.localPosition;
            Quaternion rot = transform.localRotation;

            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
      
            List<CustomSegmentBase> segments = Segments;
            
            _root = new GameObject("TrackBuilt").transform;
            _root.SetParent(transform);

            // Mesh parts are recorded in _mfList so Unbuild can destroy their meshes.
            BuildRenderer(segments, _mfList).SetParent(_root);
            var trackCollider = GenerateCollidersAndBand(segments, _root);

            // Track gets a start pose, the band as its curve, and speed nodes from every segment
            // that has pickups before PrepareTrackInfo and PrepareTrackCurve run.
            Track track = _root.gameObject.AddComponent<Track>();
            track.startPosition = BuildStartPosition(_root);
            track.trackCurve = BuildTrackBand(_root, trackCollider);
            track.speedData = ScriptableObject.CreateInstance<TrackSpeedData>();
            foreach(CustomSegmentBase s in segments)
                if (s.data.pickups != null && s.data.pickups.Count > 0)
                    track.speedData.nodes.AddRange(s.CreatePickupSpeedNodes());                
            track.PrepareTrackInfo();
            track.PrepareTrackCurve(true);
            // The start line prefab sits at this transform's origin and is parented to this
            // transform, not to _root.
            Instantiate(JMonoSingleton<CustomTrackManager>.Instance.GetStartLine(), transform).transform.localPosition = Vector3.zero;
            
            transform.localScale = scale;
            transform.localPosition = pos;
            transform.localRotation = rot;
            // Furniture is generated after the pose is restored.
            GenerateFurniture();
        }

        /// <summary>
        /// Constructs a preview like an unbuilt track does in the editor, this is done for the profiles
        /// </summary>
        public static Transform BuildProfilePreview(int profileIndex)
        {
            // The list is only filled by BuildRenderer here; the returned renderers keep their
            // meshes after the temporary segment is destroyed.
            List<MeshPart> _mfList = new List<MeshPart>();
            List<CustomSegmentBase> list = new List<CustomSegmentBase>();
            
            var go = new GameObject("S");
            Straight s = go.AddComponent<Straight>();
            s.data.FixDefaultValues();
            s.data.length = 20;
            s.ProfileIndex = profileIndex;
            list.Add(s);
            Transform rendererRoot = BuildRenderer(list, _mfList);
            DestroyImmediate(s.gameObject);
            return rendererRoot;
        }
        /// <summary>
        /// Creates a TrackRenderers object for the caller to parent. Each segment gets three sets
        /// of MeshParts: the track profile between lateral offsets 0 and 1, the border profile from
        /// 1 to 2, and the border profile again from 0 to -1, where rightP is below leftP.
        /// </summary>
        protected static Transform BuildRenderer(List<CustomSegmentBase> list, List<MeshPart> _mfList)
        {
            float initialUVOffset = 0;
            float endUVOffset = 0;
            Transform t = new GameObject("TrackRenderers").transform;
            foreach (CustomSegmentBase ts in list)
            {
                // One extra section closes the segment; e.g. Length 20 and spacing 2 give 11
                // sections at t = 0, 0.1 … 1.
                int requiredSectionCount = Mathf.RoundToInt(ts.Length / CustomTrackManager.rendererSpacing) + 1;
                List<MeshPart> ctList = new List<MeshPart>();
                
                // ctList is reused by each pass and cleared once its parts have moved into
                // _mfList.
                foreach (TrackEditorProfile.Profile.Part pp in JMonoSingleton<CustomTrackManager>.Instance.GetTrackProfile(ts.ProfileIndex).parts)
                        ctList.Add(new MeshPart(pp, t));
                
                foreach (MeshPart pp in ctList)
                    pp.Refresh(ts, requiredSectionCount, CustomTrackManager.rendererSpacing, 0, 1, initialUVOffset, out endUVOffset);
                _mfList.AddRange(ctList);
                ctList.Clear();
                
                foreach (TrackEditorProfile.Profile.Part pp in JMonoSingleton<CustomTrackManager>.Instance.GetBorderProfile(ts.ProfileIndex).parts)
                    ctList.Add(new MeshPart(pp, t));

                foreach (MeshPart pp in ctList)
                    pp.Refresh(ts, requiredSectionCount, CustomTrackManager.rendererSpacing, 1, 2, initialUVOffset, out endUVOffset);
                _mfList.AddRange(ctList);
                ctList.Clear();

                foreach (TrackEditorProfile.Profile.Part pp in JMonoSingleton<CustomTrackManager>.Instance.GetBorderProfile(ts.ProfileIndex).parts)
                    ctList.Add(new MeshPart(pp, t));

                foreach (MeshPart pp in ctList)
                    pp.Refresh(ts, requiredSectionCount, CustomTrackManager.rendererSpacing, 0, -1, initialUVOffset, out endUVOffset);
                _mfList.AddRange(ctList);
                ctList.Clear();

                initialUVOffset = endUVOffset;
            }
            return t;
        }

        /// <summary>
        /// Appends the vertices of one cross-section of ts at parameter t; height is the border
        /// wall height.
        /// </summary>
        delegate void AddProfileDelegate (CustomSegmentBase ts, float t, List<Vector3> verts, float height);
        /// <summary>
        /// Appends triangles joining the two newest cross-sections, or the last one to the first
        /// when loop is true.
        /// </summary>
        delegate void AddQuadsDelegate(List<int> triangles, int vCount, bool loop);

        /// <summary>
        /// The road collider is returned because the band mesh is cloned from it.
        /// </summary>
        private MeshFilter GenerateCollidersAndBand(List<CustomSegmentBase> list, Transform root)
        {
            MeshFilter first = GenerateCollider(list, "TrackCollider", root, trackLayer, AddTrackProfile, AddTrackQuads);
            GenerateCollider(list, "BorderCollider", root, trackBorderLayer, AddBorderProfile, AddBorderQuads);
            return first;
        }
        
        private Transform BuildStartPosition(Transform root)
        {
            // Placed 10 units behind this transform's origin, then moved under root; Build has
            // reset this transform to identity, so the pose is the same under either parent.
            Transform start = new GameObject("StartPosition").transform;
            start.parent = transform;

            start.localPosition = -10 * Vector3.forward;
            start.localRotation = Quaternion.identity;
            start.localScale = Vector3.one;

            start.parent = root;
            return start;
        }
        /// <summary>
        /// Clones the road collider mesh and sets u to 0.1 on one edge and 0.9 on the other, with v
        /// rising from 0 to 1 along the track. This relies on AddTrackProfile adding exactly two
        /// vertices per cross-section, so vertices 2i and 2i+1 share v; e.g. 6 vertices give v = 0,
        /// 0.5, 1.
        /// </summary>
        private MeshFilter BuildTrackBand(Transform parent, MeshFilter trackCollider)
        {
            // Add band to finish game object 
            GameObject b = new GameObject("Band");
            b.transform.parent = parent;
            var band_renderer = b.AddComponent<MeshRenderer>();
            // The band is never drawn; only its mesh is used.
            band_renderer.enabled = false;
            band_renderer.sharedMaterial = new Material(Shader.Find("Standard"));

            MeshFilter band_filter = b.AddComponent<MeshFilter>();
            Mesh clone = Instantiate(trackCollider.sharedMesh);
            var cloneVCount = clone.vertexCount;
            // Update uv for it so we can use it for the speedup
            Vector2[] uv = new Vector2[cloneVCount];
            int vCount =  cloneVCount / 2;
            for (var i = 0; i < vCount; i++)
            {
                float f = i * 1f / (vCount - 1);
                uv[2 * i] = new Vector2(0.1f, f);
                uv[2 * i + 1] = new Vector2(0.9f, f);
            }
            clone.uv = uv;
            band_filter.sharedMesh = clone;
            return band_filter;
        }
        
        /// <summary>
        /// Samples every segment with addProfile and stitches consecutive samples with addQuads.
        /// Each segment adds vCount - 1 cross-sections and leaves out t = 1, which the next
        /// segment's t = 0 or the closing loop supplies.
        /// </summary>
        private MeshFilter GenerateCollider(List<CustomSegmentBase> list, string name,  Transform parent, int layer, AddProfileDelegate addProfile, AddQuadsDelegate addQuads, bool show = false)
        {
            Transform t = new GameObject(name).transform;
            t.parent = parent;

            Mesh m = new Mesh();
            List<Vector3> vertexList = new List<Vector3>();
            List<int> triangles = new List<int>();
            float height = JMonoSingleton<CustomTrackManager>.Instance.TrackHeight;
            for (int j = 0; j < list.Count; j++)
            {
                CustomSegmentBase cs = list[j];
                // Type 2 segments add the previous segment's end and stitch it to that segment's
                // last sample. A copy of that end is then joined to this segment's start by a quad
                // of its own.
                bool firstPart = cs.Type == 2;
                
                if (firstPart)
                {
                    addProfile(cs.previous,1,vertexList, height);
                    addQuads(triangles, vertexList.Count, false);
                    addProfile(cs.previous,1,vertexList,height);
                    addProfile(cs, 0, vertexList, height);
                    addQuads(triangles, vertexList.Count, false);
                }
                // e.g. Length 30 and colliderSpacing 5 give vCount 7 and samples at t = 0, 1/6 …
                // 5/6.
                int vCount = Mathf.RoundToInt(cs.Length / CustomTrackManager.colliderSpacing) + 1;
                
                for (int i = 0; i < vCount - 1; i++)
                {
                    float f = i * 1f / (vCount - 1);
                    addProfile(cs,f,vertexList,height);
                    
                    // No quad follows the track's very first sample, which has nothing before it,
                    // nor a Type 2 segment's first sample, which repeats the start profile just
                    // added above.
                    if (!firstPart && (i > 0 || j > 0))
                    {
                        addQuads(triangles, vertexList.Count, false);
                    }
                    firstPart = false;
                }
            }
            // With loop true, indices wrap modulo the vertex count, joining the last cross-section
            // to the first.
            addQuads(triangles, vertexList.Count, true);
            m.SetVertices(vertexList);
            m.triangles = triangles.ToArray();
            m.RecalculateBounds();
            m.RecalculateNormals();
            t.transform.position = Vector3.zero;
            t.transform.rotation = Quaternion.identity;
            // The collider and a renderer that stays disabled unless show is set share one mesh.
            t.gameObject.AddComponent<MeshCollider>().sharedMesh = m;
            t.gameObject.layer = layer;
            t.gameObject.AddComponent<PhysicsMeshWithSmoothNormals>();
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = m;
            var renderer = t.gameObject.AddComponent<MeshRenderer>();
            if(!show)
                renderer.enabled = false;

            return t.GetComponent<MeshFilter>();
        }

        /// <summary>
        /// Sum of all segment lengths; zero after CreateMinimap has cleared the list.
        /// </summary>
        private float Length
        {
            get
            {
                float r = 0;
                for (int j = 0; j < _loadedTrack.Segments.Count; j++)
                    r += _loadedTrack.Segments[j].Length;
                return r;
            }
        }

        [ContextMenu("Unbuild")]
        public void Unbuild()
        {
            if(_loadedTrack != null)
                _loadedTrack.ClearFurniture();

            if(_root != null)
                Destroy(_root.gameObject);
            _root = null;

            // Only the meshes are destroyed here; the part GameObjects sit under _root and go with
            // it.
            if(_mfList != null)
                foreach(var part in _mfList)
                    part.Dispose();
            _mfList.Clear();
        }

        private List<MeshPart> _mfList = new List<MeshPart>();
        /// <summary>
        /// Layers given to the road and border colliders.
        /// </summary>
        public int trackLayer = 18;
        public int trackBorderLayer = 19;
        /// <summary>
        /// When true, each border cross-section adds raised wall vertices at both outer edges,
        /// giving four strips instead of two.
        /// </summary>
        public bool includeTrackBorderCollider = true;


        public void GenerateFurniture()
        {
            _loadedTrack.VerifyFurniture();
            _furnitureRoot = _loadedTrack.GenerateFurniture(_root, true, null);
            // Props are built inside the furniture root returned by the loaded track.
            foreach(var prop in _loadedTrack.props)
                prop.Build(_furnitureRoot, JMonoSingleton<CustomTrackManager>.Instance.propsLibrary);
        }

        /// <summary>
        /// Two vertices per cross-section, one at each road edge (offsets 0 and 1); BuildTrackBand
        /// depends on this pairing.
        /// </summary>
        void AddTrackProfile (CustomSegmentBase ts, float t, List<Vector3> verts, float height)
        {
            verts.Add(ts.WorldPosition(t, 0f));
            verts.Add(ts.WorldPosition(t, 1f));
        }
        /// <summary>
        /// Vertices come in pairs, each pair one strip: optional left wall (raised point, outer
        /// edge), left border (-1 to 0), right border (1 to 2), optional right wall (outer edge,
        /// raised point). Walls rise by height along the road-centre up vector.
        /// </summary>
        void AddBorderProfile (CustomSegmentBase ts, float t, List<Vector3> verts, float height)
        {
            Vector3 c1 = ts.WorldPosition(t, 0.5f);
            Vector3 r1 = ts.WorldRight(t);
            Vector3 u1 = ts.WorldUp(t, 0.5f);
            //Left
            if(includeTrackBorderCollider)
            {
                verts.Add(ts.WorldPosition(t,-1f) + height * ts.WorldUp(t, 0.5f));
                verts.Add(ts.WorldPosition(t,-1f));
            }
            verts.Add(ts.WorldPosition(t,-1f));
            verts.Add(ts.WorldPosition(t, 0f));

            //Right
            verts.Add(ts.WorldPosition(t, 1f));
            verts.Add(ts.WorldPosition(t, 2f));
            if(includeTrackBorderCollider)
            {
                verts.Add(ts.WorldPosition(t, 2f));
                verts.Add(ts.WorldPosition(t, 2f) + height * u1);
            }
        }

        void AddTrackQuads(List<int> triangles, int vCount, bool loop)
        {
            // Without loop, offset points at the previous cross-section. With loop it points at
            // the last one, and +2 and +3 wrap to vertices 0 and 1; e.g. vCount 10 gives triangles
            // (9,8,0) and (0,1,9).
            int offset = vCount - (loop ? 2 : 4);
            triangles.Add(offset + 1);
            triangles.Add(offset + 0);
            triangles.Add((offset + 2) % vCount);
            triangles.Add((offset + 2) % vCount);
            triangles.Add((offset + 3) % vCount);
            triangles.Add(offset + 1);
        }
        void AddBorderQuads(List<int> triangles, int vCount, bool loop)
        {
            // Each pass joins one strip's vertex pair to the matching pair PARTS_PER_SIDE * 2
            // vertices later, in the next cross-section, wrapping to the first cross-section when
            // loop is true.
            int PARTS_PER_SIDE = includeTrackBorderCollider ? 4 : 2;
            int offset = vCount - (loop ? 2 : 4) * PARTS_PER_SIDE;
            for(int i = 0 ; i < PARTS_PER_SIDE ; i++)
            {
                triangles.Add(offset + 1);
                triangles.Add(offset + 0);
                triangles.Add((offset + PARTS_PER_SIDE * 2) % vCount);
                triangles.Add((offset + PARTS_PER_SIDE * 2) % vCount);
                triangles.Add((offset + PARTS_PER_SIDE * 2 + 1) % vCount);
                triangles.Add(offset + 1);
                offset += 2;
            }
        }
    }
}
