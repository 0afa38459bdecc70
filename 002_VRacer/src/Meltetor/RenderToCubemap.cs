/*
 * Bakes the scene into a cube RenderTexture from the main VR camera's position, then gives the
 * baked renderers a single projection material that samples it. Render skips the bake at High
 * performance, turns back on any renderers an interrupted bake left off, and restarts DoRender.
 * DoRender splits the enabled mesh renderers on the chosen layer into baked and discarded sets,
 * renders each face with only the baked set enabled, and records original materials in _map so
 * Clear can put them back. _pending lists renderers the running bake may have disabled.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using Meltetor.VR;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;

namespace Meltetor
{
    public class RenderToCubemap : JMonoBehaviour
    {
        public int cubemapSize = 128;
        public List<Shader> shaderDiscardList = new List<Shader>();
        public string texProp = "_Tex";
        public float fadeTime = 10.0f;

        public Camera renderCamera;
        public RenderTexture cubemap; 
        public Material material;
        public int layer;
        private bool _rendered;
        private IPerformanceManager _perf;
        private Dictionary<Renderer, Material[]> _map = new Dictionary<Renderer, Material[]>();
        private readonly List<Renderer> _pending = new List<Renderer>();

        private void OnDestroy()
        {
            Destroy(cubemap);
        }

        [ContextMenu("Render")]
        public void Render(System.Action callback)
        {
            if (_perf == null)
            {
                _perf = JServices.Get<IPerformanceManager>();
            }

            if (_perf.CurrentLevel == PerformanceManager.PerformanceLevel.High)
            {
                callback?.Invoke();
                return; 
            }
          
            // A bake stopped midway may leave renderers disabled; they are re-enabled before the
            // coroutine is stopped and started again.
            foreach (var r in _pending)
            {
                if (r != null)
                {
                    r.enabled = true;
                }
            }
            _pending.Clear();
            StopAllCoroutines(); 
            StartCoroutine(DoRender(callback));
        }

        IEnumerator<WaitForEndOfFrame> DoRender(System.Action callback)
        {
            // Restores the previous bake's materials first, so the originals recorded later are
            // the real ones and not the projection material.
            Clear();
            
            
            if (cubemap == null)
            {
                // Created once with a 16-bit depth buffer, no MSAA and no mipmaps; cubemapSize is
                // read only here.
                cubemap = new RenderTexture(cubemapSize, cubemapSize, 16);
                cubemap.dimension = TextureDimension.Cube;
                cubemap.hideFlags = HideFlags.HideAndDontSave;
                cubemap.antiAliasing = 1;
                cubemap.useMipMap = false;
                cubemap.name = "_HangarCubemap" + cubemap.antiAliasing;
            }

            yield return new WaitForEndOfFrame();

            var renderersToDiscard = new List<Renderer>();
            var renderers = new List<Renderer>();
            var rendererArray = FindObjectsOfType<MeshRenderer>();
            var perf = JServices.Get<IPerformanceManager>();

            for (var j = 0; j < rendererArray.Length; j++)
            {
                var mr = rendererArray[j];
                var ignore = false;
                // Renderers that are disabled or on another layer land in neither list and are
                // left alone.
                if (mr.gameObject.layer == layer && mr.enabled)
                {
                    var discardComponent = mr.GetComponentInParent<CubemapDiscard>();
                    // Discarded: anything under a PlayableDirector, under a CubemapDiscard whose
                    // excludeAt is not above the current level, using a listed shader on its first
                    // material, carrying TextMeshPro, or with any material whose renderQueue is
                    // above 2400.
                    if (mr.GetComponentInParent<PlayableDirector>() != null)
                    {
                        ignore = true;
                    }
                    else if (discardComponent != null && discardComponent.excludeAt <= perf.CurrentLevel)
                    {
                        ignore = true;
                    }
                    

                    if (!ignore && shaderDiscardList.Contains(mr.sharedMaterial.shader))
                    {
                        ignore = true;
                    }

                    if (!ignore && mr.GetComponent<TextMeshPro>() != null)
                    {
                        ignore = true;
                    }

                    if (!ignore)
                    {
                        foreach (var sharedMaterial in mr.sharedMaterials)
                        {
                            if (sharedMaterial.renderQueue > 2400)
                            {
                                ignore = true;
                            }    
                        }
                    } 

                    if (ignore)
                    {
                        renderersToDiscard.Add(mr);
                    }
                    else
                    {
                        renderers.Add(mr);
                    }
                }
            }

            var rootPosition = FindObjectOfType<UIRootPosition>();
            JLog($"RenderToCubemap: " + (rootPosition != null ? rootPosition.name : "UNKNOWN"));

            renderCamera.transform.position = VRMainCamera.Main.transform.position;
    		
            material.SetVector ("_ProjectionPos", renderCamera.transform.position);

            material.SetTexture(texProp, cubemap);
            // Recorded before anything is disabled, so Render can re-enable them if this bake is
            // interrupted.
            _pending.AddRange(renderersToDiscard);
            _pending.AddRange(renderers);

            yield return new WaitForEndOfFrame();
            foreach (var i in renderersToDiscard)
            {
                if (i != null)
                {
                    i.enabled = false;
                }
            }

            // One face per frame, selected by the bits 1<<0 to 1<<5; the baked set is on only
            // around each RenderToCubemap call, so between calls both sets are off.
            for (var i = 0; i < 6; i++)
            {
                foreach (var i1 in renderers)
                {
                    if (i1 != null)
                    {
                        i1.enabled = true;
                    }
                }

                renderCamera.RenderToCubemap(cubemap, (1 << i));
                foreach (var i1 in renderers)
                {
                    if (i1 != null)
                    {
                        i1.enabled = false;
                    }
                }

                yield return new WaitForEndOfFrame();
            }

            // Each slot of the copied material array is replaced by the projection material, and
            // the original array is stored in _map first so Clear can restore it.
            foreach (var i in renderers)
            {
                if (i == null) continue;
                _map[i] = i.sharedMaterials;
                var e = i.sharedMaterials;
                for (var j = 0; j < e.Length; j++)
                {
                    e[j] = material;
                }

                i.sharedMaterials = e;

                i.enabled = true;
            }

            foreach (var i in renderersToDiscard)
            {
                if (i != null)
                {
                    i.enabled = true;
                }
            }

            _pending.Clear();
            _rendered = true;

            callback?.Invoke();
        }

        public void Clear()
        {
            foreach (var kp in _map)
            {
                if (kp.Key != null)
                {
                    kp.Key.sharedMaterials = kp.Value;
                }
            }
            _map.Clear();
            _rendered = false;
        }

        /// <summary>
        /// Also destroys the cubemap; the next bake creates a new one.
        /// </summary>
        public void FullClear()
        {
            Clear();

            Destroy(cubemap);
        }
    }
}
