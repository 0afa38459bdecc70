/*
 * Owns one child mesh object for a single profile part and rebuilds its geometry along a segment.
 * The constructor creates the GameObject with the part's material under root. Refresh clears the
 * mesh and refills it from cross-sections that the profile part generates. Dispose destroys the
 * mesh. The UV offset fields carry texture position between consecutive parts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VRacer.TrackEditor
{
    public class MeshPart
    {
        public float initialUVOffset, endUVOffset;

        private Transform transform;
        private Mesh _mesh;

        private TrackEditorProfile.Profile.Part _profilePart;
        public TrackEditorProfile.Profile.Part ProfilePart => _profilePart;

        /// <summary>
        /// Continues the texture from an earlier part only when both use the same profile part.
        /// </summary>
        public void MatchUVOffset(MeshPart part)
        {
            if(part.ProfilePart == _profilePart)
                initialUVOffset = part.endUVOffset;
        }

        public MeshPart(TrackEditorProfile.Profile.Part p, Transform root)
        {
            _profilePart = p;

            GameObject gameObject = new GameObject(root.name + "_part");

            _mesh = new Mesh();
            _mesh.name = gameObject.name + "_mesh";

            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            MeshRenderer renderer = gameObject.AddComponent<MeshRenderer>();

            meshFilter.sharedMesh = _mesh;
            renderer.sharedMaterial = p.material;
            // Takes root's layer at construction time.
            gameObject.layer = root.gameObject.layer;

            transform = gameObject.transform;
            transform.parent = root;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        public void Refresh(CustomSegmentBase ts, int lCount, float spacing, float leftP, float rightP, float initialUVOffset, out float endUvOffset)
        {
            endUvOffset = 0;
            int vCount = _profilePart.vertices.Count;

            List<Vector3> vList = new List<Vector3>();
            List<Vector2> uvList = new List<Vector2>(), uvList2 = new List<Vector2>();
            List<int> tList = new List<int>();

            Vector3 endPosition = Vector3.zero;
            for(int i = 0 ; i < lCount ; i++)
            {
                // Sections are evenly spaced from t = 0 to 1, so lCount must be at least 2.
                float t = i * 1f / (lCount - 1);

                Vector3 up = ts.WorldUp(t, 0.5f);
                
                // AddSection receives the distance along the segment and the edges at offsets
                // leftP and rightP; the last flag is true when rightP < leftP.
                _profilePart.AddSection(initialUVOffset, ts.Length * t, ts.WorldPosition(t,leftP), ts.WorldPosition(t,rightP), up, vList, uvList, uvList2, tList, rightP < leftP);
            }

            // Wrapped into [0,1); e.g. initial 0.2, Length 50 and vTile 0.1 give 5.2, stored as
            // about 0.2.
            endUVOffset = (initialUVOffset + ts.Length * _profilePart.vTile) % 1f;
            _mesh.Clear();
            _mesh.SetVertices(vList);
            _mesh.SetUVs(0, uvList);
            _mesh.SetUVs(1, uvList2);
            _mesh.triangles = tList.ToArray();
            _mesh.RecalculateBounds();
            _mesh.RecalculateNormals();
            _mesh.RecalculateTangents();
        }
        
        /// <summary>
        /// Only the mesh is destroyed; the GameObject remains until its parent is destroyed.
        /// </summary>
        public void Dispose()
        {
            Object.Destroy(_mesh);
        }
    }
}
