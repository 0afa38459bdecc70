/*
 * Places one copy of a mesh on the track centre line. `Transform` sends a template vertex through
 * `localToWorldMatrix` and turns its local z into a distance along the track by interpolating
 * across `lengthOnTrack` over `objectLength`. It then sets z to zero and pushes vertices far from
 * the centre outward using the side deformation for their side. `Clone` gives
 * `FurnitureCenterStretch` a separate copy for each repeat, so the placement can be changed for
 * every copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace VRacer.TrackEditor.Furniture
{
    public class DuplicateCenterObject : IDuplicateObject
    {
        static public ITrackSequence trackSequence;
        
        public Mesh mesh;
        public Material material;
        public Matrix4x4 localToWorldMatrix;
        /// <summary>
        /// x and y are the track distances where the object's local z of 0 and `objectLength` land.
        /// x is also the sort key.
        /// </summary>
        public Vector2 lengthOnTrack;
        public List<SideDeformation> sideDeformations;
        /// <summary>
        /// The object's extent along local z, which divides the transformed z to give a 0..1
        /// fraction.
        /// </summary>
        public float objectLength;
        public bool invertWinding;
        public bool collider;
        public TrackHeightMode heightMode;
        public float absoluteHeight;

        //-----------------------------------------------------
        #region FROM IDuplicateObject
        //-----------------------------------------------------

        public Mesh Mesh { get { return mesh; } }
        public Material Material { get { return material; } }
        public bool InvertWinding { get { return invertWinding; } }
        /// <summary>
        /// Sorting on the start distance keeps copies with the same material in track order inside
        /// one merged mesh.
        /// </summary>
        public float SortCriteria { get { return lengthOnTrack.x; } }
        public bool IsCollider { get => collider; }

        public TrackHeightMode HeightMode { get => heightMode; }
        public float AbsoluteHeight => absoluteHeight;

        //-----------------------------------------------------
        public void Transform(Vector3 vertex, out Vector3 offset, out Vector3 worldUpOffset, out float zOffsetOnTrack, out float side)
        //-----------------------------------------------------
        {
            worldUpOffset = Vector3.zero;
            offset = localToWorldMatrix.MultiplyPoint3x4(vertex);
            // Mathf.Lerp clamps its fraction, so z outside 0..objectLength snaps to the ends.
            // Example: lengthOnTrack (100,110), objectLength 5, z 2.5 gives 105.
            zOffsetOnTrack = Mathf.Lerp(lengthOnTrack.x, lengthOnTrack.y, offset.z/objectLength);
            // The along-track position now lives in `zOffsetOnTrack`, so only lateral and vertical
            // offsets remain.
            offset.z = 0;
            // Only vertices more than 8 units from the centre are displaced. Positive x uses entry
            // 1 and negative x uses entry 0, and a null entry leaves them as they are. Example: x
            // 10 with Distance 3 becomes 13, and x -10 becomes -13.
            if(Math.Abs(offset.x) > 8f) {
                float _s = Mathf.Sign(offset.x);
                SideDeformation _apply = sideDeformations[ _s > 0 ? 1 : 0];
                if( _apply != null) {
                    offset.x += _s * _apply.Distance(zOffsetOnTrack);
                }
            }
            // Centre objects always pass the same side value of 0.5 to the track sequence.
            side = 0.5f;
        }
       
        //-----------------------------------------------------
        public void DuplicateObjects(Transform root)
        //-----------------------------------------------------
        {
        }

        //-----------------------------------------------------
        #endregion
        //-----------------------------------------------------

        //-----------------------------------------------------
        public DuplicateCenterObject Clone()
        //-----------------------------------------------------
        {
            // The sideDeformations list is shared with the clone, not copied. heightMode and
            // absoluteHeight are carried over as well.
            return new DuplicateCenterObject { 
                mesh = this.mesh,
                material = this.material,            
                sideDeformations = this.sideDeformations,                
                localToWorldMatrix = this.localToWorldMatrix,            
                lengthOnTrack = this.lengthOnTrack,
                objectLength = this.objectLength,
                invertWinding = this.invertWinding,
                collider = this.collider,
                heightMode = this.heightMode,
                absoluteHeight = this.absoluteHeight
            };
        }
    }
}
