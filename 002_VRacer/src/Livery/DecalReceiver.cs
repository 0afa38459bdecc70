/*
 * Marks a mesh that can receive decals. It carries its bit index for mesh filters, an optional
 * mirror partner, a filteredOut flag and whether suit painting reads its color mask.
 */
using UnityEngine;

namespace Livery
{
    public class DecalReceiver : MonoBehaviour
    {
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;

        public bool filteredOut;
        /// <summary>
        /// Set by DecalModelRoot.Init from list order and used as a bit position.
        /// </summary>
        public int meshIndex = 0;


        [Header("For suits, specify which mesh use the mask instead of the standard rendering")]
        public bool useColorMask = false;
        /// <summary>
        /// Negative means no partner, and MirroredIndex then returns meshIndex.
        /// </summary>
        public int mirroredIndex = -1;

        public int MirroredIndex
        {
            get
            {
                return mirroredIndex < 0 ? meshIndex : mirroredIndex;
            }
        }

        /// <summary>
        /// Created on the first ApplyCompositing and released to DecalRendering in OnDestroy.
        /// </summary>
        RenderTexture _livery;

        /// <summary>
        /// Renders the whole composition into a texture of this receiver's own and shows it on its
        /// material; DecalModelRoot.ApplyCompositing does the same once for all its receivers.
        /// </summary>
        public void ApplyCompositing(DecalComposition cmp)
        {
            if (_livery == null)
                _livery = JMonoSingleton<DecalRendering>.Instance.CreateRenderTexture();
            JMonoSingleton<DecalRendering>.Instance.RenderLivery(cmp, _livery, false);
            meshRenderer.material.SetTexture(BikeCustomizer.albedoProp, _livery);
        }

        void OnDestroy()
        {
            if (JMonoSingleton<DecalRendering>.Exists)
                JMonoSingleton<DecalRendering>.Instance.ReleaseRenderTexture(_livery);
        }

        void OnValidate()
        {
            // Outside play mode the collider is kept off; DecalModelRoot enables colliders when
            // editing starts.
            if (!Application.isPlaying)
                if(TryGetComponent<Collider>(out var c))
                    c.enabled = false;
        }
    }
}
