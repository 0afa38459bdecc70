/*
 * Holds a world z interval and its length. `ComputeRange` fills it from renderer bounds.
 */
using UnityEngine;

namespace VRacer.TrackEditor.Furniture
{
    //--------------------------------------------------------------
    public class ZRange : JMonoBehaviour
    //--------------------------------------------------------------
    {
        public Vector2 zRange;

        //-----------------------------------------------------
        public float Length { get { return zRange.y - zRange.x; } }

        //-----------------------------------------------------
        protected void ComputeRange(bool includeChildren = true)
        //-----------------------------------------------------
        {
            Renderer[] renderers = includeChildren ? GetComponentsInChildren<Renderer>() : new Renderer[] { gameObject.GetComponent<Renderer>() };
            // With no renderers, `zRange` keeps its old value.
            if(renderers.Length == 0) return;

            // Only possible without children, when this object has no Renderer. It falls back to
            // the first child's renderer unless that child holds a FurnitureRepeater.
            if(renderers[0] == null)
            {
                if(transform.childCount > 0 && transform.GetChild(0).GetComponent<FurnitureRepeater>() == null) renderers[0] = transform.GetChild(0).GetComponent<Renderer>();
                if(renderers[0] == null) return;
            }

            Bounds bounds = renderers[0].bounds;
            for(int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            // Only the z extent of the combined world bounds is kept.
            zRange.x = bounds.min.z;
            zRange.y = bounds.max.z;
        }
    }
}
