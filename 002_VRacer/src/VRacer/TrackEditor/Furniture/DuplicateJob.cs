/*
 * Builds the combined meshes for a group of duplicate objects that share one material. The
 * constructor reads each distinct template mesh once into `_meshDic` and allocates the output
 * buffers. `Run` maps every template vertex onto the track through the static
 * `DuplicateObject.trackSequence` and appends vertices, UVs and shifted triangle indices.
 * `Complete` then turns each filled buffer into a GameObject under the root, so `Run` must come
 * before `Complete`. A collider group writes everything into one buffer without UVs. A render
 * group gets one buffer per input, unless `merge` sends them all into the first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
    public class DuplicateJob : JobBase, IJob
    {
        /// <summary>
        /// Set by FurnitureRoot.DrawNow before jobs are built. When true, every render input is
        /// appended to `_outputs[0]`.
        /// </summary>
        static public bool merge;

        private List<IDuplicateObject> _input; // DuplicateObject Or DuplicateCenterObject
        private List<Output> _outputs = new List<Output>();

        /// <summary>
        /// Keyed by template mesh so that shared templates read their arrays only once. Unity's
        /// Mesh array getters return copies.
        /// </summary>
        private Dictionary<Mesh, System.Tuple<Vector3[], Vector2[], Vector2[], int[]>> _meshDic = new Dictionary<Mesh, System.Tuple<Vector3[], Vector2[], Vector2[], int[]>>(); // vertices, uvs, uv2, indices

        private bool collider;
        private Transform _root;
        private Material _overrideMaterial;
        private Material _material;

        public DuplicateJob(List<IDuplicateObject> input, Transform root, ITrackSequence ts, Material overrideMaterial = null)
        {
            // `Run` reads the track sequence from this static field, so it must be set before
            // `Run`.
            DuplicateObject.trackSequence = ts;
            
            _overrideMaterial = overrideMaterial;
            // The input list must not be empty. The first element decides the material and the
            // collider mode for the whole group.
            _material = input[0].Material;
            _root = root;
            _input = input;

            collider = _input[0].IsCollider;
            foreach(IDuplicateObject _do in input) {
                // Render mode creates one buffer per input. With `merge` set, only the first
                // buffer is filled.
                if(!collider) _outputs.Add(new Output());
                
                // In collider mode the UV arrays are stored as null, and `Run` never reads them.
                if(!_meshDic.ContainsKey(_do.Mesh)) _meshDic[_do.Mesh] = new System.Tuple<Vector3[], Vector2[], Vector2[], int[]>(_do.Mesh.vertices, collider ? null : _do.Mesh.uv, collider ? null : _do.Mesh.uv2, _do.Mesh.triangles);
                
            }
            // Collider mode uses a single buffer for all inputs.
            if(collider) _outputs.Add(new Output());
        }

        //--------------------------------------------------------------
        public void Run()
        //--------------------------------------------------------------
        {
            int idx = 0;
            foreach(IDuplicateObject _do in _input) 
            {
                Output _output = _outputs[idx];
                // Template indices are shifted by the vertices already in the buffer. Example: if
                // the first copy added 24 vertices, the second copy's index 0 becomes 24.
                int offset = _output.vertices.Count;
                Vector3[] vertices = _meshDic[_do.Mesh].Item1;
                Vector2[] uvs = _meshDic[_do.Mesh].Item2;
                Vector2[] uv2 = _meshDic[_do.Mesh].Item3;
                int[] indices = _meshDic[_do.Mesh].Item4;
                int direction;
                
                for( int i=0; i<vertices.Length; i++)
                {
                _do.Transform(vertices[i], out Vector3 offsetOnTrack, out Vector3 worldUpOffset, out float zOffsetOnTrack, out float side);
                
                // RelativeSurface uses the short overload. The other modes also pass the up
                // offset, whether the height is absolute, and the height value.
                _output.vertices.Add(_do.HeightMode != TrackHeightMode.RelativeSurface ? 
                                    DuplicateObject.trackSequence.WorldPosition(zOffsetOnTrack, offsetOnTrack , worldUpOffset, _do.HeightMode == TrackHeightMode.AbsoluteHeight, _do.AbsoluteHeight, side ) : 
                                    DuplicateObject.trackSequence.WorldPosition(zOffsetOnTrack, offsetOnTrack , side) );
                }    
                
                // In collider mode the cached UV arrays are null and collider meshes need none, so
                // UVs are skipped.
                if(!collider) {
                    _output.uvs.AddRange(uvs);
                    _output.uv2.AddRange(uv2);
                }
                // A direction of 1 keeps each triangle as (i, i+1, i+2). A direction of 2 emits
                // (i, i+2, i+1), which reverses winding for mirrored templates.
                direction = _do.InvertWinding ? 2 : 1;
                for (int i = 0; i < indices.Length; i+=3)
                {
                    _output.indices.Add(offset + indices[i]);
                    _output.indices.Add(offset + indices[i + direction]);
                    _output.indices.Add(offset + indices[i + 3 - direction]);
                }
                
                // The buffer index moves on per input only for separate render meshes.
                if(!merge && !collider) idx++;
            }
        }
        
        //--------------------------------------------------------------
        public void Complete()
        //--------------------------------------------------------------
        {
            // DuplicateCenterObject's version of `DuplicateObjects` does nothing.
            foreach(IDuplicateObject _do in _input) {
                _do.DuplicateObjects(_root);
            }

            foreach(Output _o in _outputs)
            {
                // Stops at the first empty buffer, so no buffer after it is built. With `merge`,
                // this skips the unused buffers after the first.
                if(_o.vertices.Count == 0) return;
                // A UV count mismatch is only logged. `Create` leaves out any UV channel whose
                // count differs.
                if(!_o.CheckValidity()) Debug.Log($"verts={_o.vertices.Count} and uvs={_o.uvs.Count} on compositeRoot={_root.name}");
                _o.collider = collider;

                _o.Create(_material, _root);
            }
        }

        //--------------------------------------------------------------
        #region FROM IJob
        //--------------------------------------------------------------

        float IJob.submissionTime { get { return base.submissionTime; } set { base.submissionTime = value; } }
        /// <summary>
        /// These explicit IJob members, like the one above, only forward to the JobBase members of
        /// the same name.
        /// </summary>
        float IJob.startTime { get { return base.startTime; } set { base.startTime = value; } }
        float IJob.endTime { get { return base.endTime; } set { base.endTime = value; } }
        float IJob.completeStartTime { get { return base.completeStartTime; } set { base.completeStartTime = value; } }
        float IJob.completeTime { get { return base.completeTime; } set { base.completeTime = value; } }
        string IJob.name { get { return base.name; } set { base.name = value; } }
        int IJob.type { get { return base.type; } set { base.type = value; } }
        int IJob.id { get { return base.id; } set { base.id = value; } }
        int IJob.worker { get { return base.worker; } set { base.worker = value; } }
        float IJob.priority { get { return base.priority; } set { base.priority = value; } }

        //--------------------------------------------------------------
        #endregion
        //--------------------------------------------------------------

        private class Output
        {
            /// <summary>
            /// Accumulated geometry for one output mesh. UV lists stay empty for colliders.
            /// </summary>
            public List<Vector3> vertices = new List<Vector3>();
            public List<Vector2> uvs = new List<Vector2>();
            public List<Vector2> uv2 = new List<Vector2>();
            
            public List<int> indices = new List<int>();
            public bool collider;
            //-----------------------------------------------------
            public bool CheckValidity()
            //-----------------------------------------------------
            {
                // An empty UV list is valid. A non-empty one must match the vertex count.
                return (uvs.Count == 0 || vertices.Count == uvs.Count) && (uv2.Count == 0 || vertices.Count == uv2.Count);
            }

            //-----------------------------------------------------
            public GameObject Create(Material material, Transform root)
            //-----------------------------------------------------
            {
                Mesh _mesh = new Mesh();
                // 16-bit indices address at most 65535 vertices, so larger buffers switch to
                // 32-bit. Example: 70000 vertices gives UInt32.
                _mesh.indexFormat = vertices.Count > 65534 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
                _mesh.SetVertices(vertices);
                _mesh.SetIndices(indices, MeshTopology.Triangles, 0);
                
                if(uvs.Count == vertices.Count) _mesh.SetUVs (0, uvs);
                if(uv2.Count == vertices.Count) _mesh.SetUVs (1, uv2);
                
                // No normals are copied from the templates, so they are rebuilt from the final
                // positions.
                _mesh.RecalculateNormals();
                
                GameObject g = new GameObject();
                g.AddComponent<MeshFilter>().sharedMesh = _mesh;
                if(!collider)
                {
                    g.layer = root.gameObject.layer;
                    g.AddComponent<MeshRenderer>().sharedMaterial = material;
                }
                else
                {
                    MeshCollider _cc = g.AddComponent<MeshCollider>();
                
                    int _layerFromMaterial = 0;
                    // The collider layer is taken from the digits after the material name's last
                    // underscore. Example: "Collider_12" gives layer 12. A non-numeric suffix
                    // makes int.Parse throw, and a null material or a result of 0 falls back to
                    // TrackBorderLayer.
                    if(material != null) _layerFromMaterial = int.Parse(material.name.Substring(material.name.LastIndexOf("_") +1));
                    g.layer =_layerFromMaterial == 0 ? Track.TrackBorderLayer : _layerFromMaterial;
                }
                
                g.transform.SetParent(root); 
                
                // The child count is read after parenting, so the third child under root is named
                // "<material>_3".
                if(material != null) g.name = material.name + "_" + root.childCount;
                
                return g;
            }
        }
    }
}
