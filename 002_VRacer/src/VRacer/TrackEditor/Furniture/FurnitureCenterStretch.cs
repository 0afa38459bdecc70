/*
 * Turns each enabled MeshRenderer under this stretch into DuplicateCenterObjects for a track span.
 * It measures each child's world z bounds against the root's center section. It then places the
 * child according to the stretch type: at the span start, at the span end, stretched once over the
 * span, or repeated. Repeats follow a FurnitureRepeater's positions when one is above the
 * renderer, and otherwise fill evenly spaced slots. The objects are appended to the caller's list
 * for FurnitureRoot to merge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
//--------------------------------------------------------------

{
    public class FurnitureCenterStretch : StretchBase
    //--------------------------------------------------------------
    {
        //-----------------------------------------------------
        public void Draw(Vector2 lengthOnTrack, List<IDuplicateObject> list, List<SideDeformation> deformations)
        //-----------------------------------------------------
        {
            OnValidate();
            foreach(MeshRenderer _renderer in GetComponentsInChildren<MeshRenderer>())
            {
                if(!_renderer.enabled) continue;

                // The Vector3 is narrowed to a Vector2, so x holds the child's world min z and y
                // holds its max z.
                Vector2 childScaleAndOffset = new Vector3(_renderer.bounds.min.z, _renderer.bounds.max.z);
                float zChild = _renderer.transform.position.z;
                
                float zScale = childScaleAndOffset.y - childScaleAndOffset.x;

                Vector2 zScaleAndOffset = Root.center.zRange;
                float length = Root.center.Length;
                // How many center sections fit the span. Example: span 100 and section length 20
                // give 5.
                float ratio = (lengthOnTrack.y-lengthOnTrack.x) / length;
                // The child's transform is applied first, then the result is shifted back by its
                // min z. Local z then runs from 0 to zScale, which matches the fraction in
                // DuplicateCenterObject.Transform.
                Matrix4x4 matrix = Matrix4x4.TRS(-childScaleAndOffset.x * Vector3.forward, Quaternion.identity, Vector3.one) * _renderer.transform.localToWorldMatrix;
                Vector3 scaleSign = _renderer.transform.lossyScale;
                // A negative product of the scale components means the child is mirrored, so its
                // triangles must be flipped.
                bool invertWinding = scaleSign.x*scaleSign.y*scaleSign.z < 0;

                // A name ending in "_collider", in any case, makes a collider object whose
                // material comes from its layer.
                bool collider = _renderer.name.ToLower().EndsWith("_collider");
                DuplicateCenterObject furniture = new DuplicateCenterObject {
                    mesh = _renderer.GetComponent<MeshFilter>().sharedMesh,
                    material = collider ? ColliderMaterial(_renderer.gameObject.layer) : _renderer.sharedMaterial,
                    localToWorldMatrix = matrix,
                    objectLength = zScale,
                    sideDeformations = deformations,
                    invertWinding = invertWinding,
                    collider = collider

                };

                switch(type)
                {
                    
                    case Type.Start:
                        // Anchored at the span start, keeping the child's offset from the
                        // section's start. Example: span start 50, child z 2..4, section start 0
                        // gives 52..54.
                        furniture.lengthOnTrack = new Vector2(lengthOnTrack.x + childScaleAndOffset.x - zScaleAndOffset.x, lengthOnTrack.x + childScaleAndOffset.y - zScaleAndOffset.x);
                        list.Add(furniture);
                    break;

                    case Type.End:
                        // Anchored at the span end, keeping the child's offset from the section's
                        // end.
                        furniture.lengthOnTrack = new Vector2(lengthOnTrack.y + childScaleAndOffset.x - zScaleAndOffset.y, lengthOnTrack.y + childScaleAndOffset.y - zScaleAndOffset.y);
                        list.Add(furniture);
                    break;

                    case Type.CenterOnce:
                        // The start follows the span start and the end follows the span end, with
                        // offsets scaled by `ratio`.
                        furniture.lengthOnTrack = new Vector2(lengthOnTrack.x + (ratio * (childScaleAndOffset.x - zScaleAndOffset.x)), lengthOnTrack.y + (ratio * (childScaleAndOffset.y - zScaleAndOffset.y)));
                        list.Add(furniture);
                    break;

                    case Type.CenterRepeat:
                        
                        // Example: span 92 and section 20 give ratio 4.6, so there are 5 copies
                        // with a step of 18.4.
                        int actualCount = UnityEngine.Mathf.RoundToInt(ratio);
                        float actualZStep = (lengthOnTrack.y - lengthOnTrack.x) / actualCount;

                        FurnitureRepeater _repeater = _renderer.GetComponentInParent<FurnitureRepeater>(true);
                        if( _repeater != null)
                        {
                            List<Vector3> positions = _repeater.GetPositions(actualCount);
                            for(int i=0; i < positions.Count; i++)
                            {
                               
                               Vector3 _p= positions[i];
                             
                                Vector2 cso;
                                // The repeater position plus the child's bounds relative to its
                                // own pivot z.
                                cso.x = _p.z + (childScaleAndOffset.x - zChild);
                                cso.y = _p.z + (childScaleAndOffset.y - zChild);

                                
                                // `ratio/actualCount` equals step/length. With the example above,
                                // each section unit becomes 0.92 track units.
                                furniture.lengthOnTrack = new Vector2(lengthOnTrack.x + (ratio * (cso.x -zScaleAndOffset.x) / actualCount ), lengthOnTrack.x + (ratio * (cso.y - zScaleAndOffset.x) / actualCount ));
                                // `furniture` is reused and changed on each pass, so a clone is
                                // added. Clones share the deformation list.
                                list.Add(furniture.Clone());
                            }
                        }
                        else
                        {
                            for(int i=0; i < actualCount; i++)
                            {
                                // Copy i sits in the slot [start+step*i, start+step*(i+1)], with
                                // the child's start and end offsets scaled by step/length.
                                furniture.lengthOnTrack = new Vector2(lengthOnTrack.x + actualZStep * i + (actualZStep * (childScaleAndOffset.x - zScaleAndOffset.x) / length), lengthOnTrack.x + actualZStep * (i+1) + (actualZStep * (childScaleAndOffset.y - zScaleAndOffset.y) / length));
                                list.Add(furniture.Clone());
                            }
                        }
                    break;

                    // Any other type adds nothing.
                    default:
                    
                    break;
                }
                
            }
        }

    }
    
    

}
