/*
 * Produces offscreen renders: livery thumbnails on a bike model, views from a given camera, single
 * objects framed by their bounds, and replay portraits through a helper. For a thumbnail, the
 * livery is composed into a temporary texture and set as the albedo of a cached model instance.
 * That instance is rendered under a studio light with the scene's other lights off, and the
 * material and lights are restored afterwards. Cameras in renderView are picked by index: the
 * livery type for thumbnails and slot 3 for object renders.
 */
using System;
using UnityEngine;
using VRacer.UI.View;

namespace Livery
{
    public class DecalScreenshoter : JMonoSingleton<DecalScreenshoter>
    {
        public Camera[] renderView;
        public Light studioLight;
        
        [SerializeField] private PortraitForReplay _portraitForReplay;

        /// <summary>
        /// Holds the prefab last used for thumbnails and the live instance made from it; the
        /// instance is rebuilt only when the prefab changes.
        /// </summary>
        private DecalModelRoot _modelToThumbnail;
        private DecalModelRoot _loadedModel;

        /// <summary>
        /// Holds the lights disabled by the last ActivateStudioLight(true), so the false call
        /// re-enables exactly those.
        /// </summary>
        private Light[] mainLights = new Light[0];

        public void RenderLiveryThumbnail(DecalComposition cmp, RenderTexture target)
        {
            RenderTexture tempRT = JMonoSingleton<DecalRendering>.Instance.CreateRenderTexture(1024);
            JMonoSingleton<DecalRendering>.Instance.RenderLivery(cmp, tempRT, false);

            DecalModels.ItemModel iModel =
                JMonoSingleton<DecalRendering>.Instance.DecalModels.GetItemModel(cmp.type, cmp.variation);
            DecalModelRoot m = iModel.decalModel;

            if (m != _modelToThumbnail)
            {
                _modelToThumbnail = m;
                if (_loadedModel != null) Destroy(_loadedModel.gameObject);
                _loadedModel = Instantiate(_modelToThumbnail, transform);
                _loadedModel.transform.Rotate(0, iModel.rotationForScreenshoter, 0, Space.World);
            }

            _loadedModel.gameObject.SetActive(true);
            _loadedModel.InitVariations(cmp.type, cmp.variation);
            // The shared material is edited in place, so its original textures are saved here and
            // put back after the render. Without that, every renderer using this material would
            // keep showing the thumbnail livery.
            Material mat = _loadedModel.GetComponentInChildren<DecalReceiver>().meshRenderer.sharedMaterial;

            Texture albedo = mat.GetTexture(BikeCustomizer.albedoProp);
            Texture normal = mat.GetTexture(BikeCustomizer.normalMaskProp);
            Texture normalVariation = _loadedModel.GetNormal(cmp.tVariation);

            mat.SetTexture(BikeCustomizer.albedoProp, tempRT);
            // If the requested variation has no normal map, the material's own normal texture
            // stays in use.
            if (normalVariation != null) mat.SetTexture(BikeCustomizer.normalMaskProp, normalVariation);

            ActivateStudioLight(true);
            // The camera keeps this target texture after the call.
            renderView[cmp.type].targetTexture = target;
            renderView[cmp.type].Render();
            ActivateStudioLight(false);

            mat.SetTexture(BikeCustomizer.albedoProp, albedo);
            mat.SetTexture(BikeCustomizer.normalMaskProp, normal);
            _loadedModel.gameObject.SetActive(false);

            JMonoSingleton<DecalRendering>.Instance.ReleaseRenderTexture(tempRT);
        }

        /// <summary>
        /// Hand geometry and the desk UI are hidden only while the render runs. Hands are restored
        /// only if they were visible at the start.
        /// </summary>
        public void RenderToTexture(RenderTexture rt, Camera view)
        {
            bool show = JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.ShowHands;
            if (show)
            {
                JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.HideHandGeometryTemporary(true);
            }

            JMonoSingleton<UICoreController>.Instance.ShowDesk(false);
            view.targetTexture = rt;
            rt.antiAliasing = 4;
            view.Render();
            view.targetTexture = null;
            JMonoSingleton<UICoreController>.Instance.ShowDesk(true);

            if (show)
            {
                JMonoSingleton<Meltetor.VR.VRHandedInputSelector>.Instance.HideHandGeometryTemporary(false);
            }
        }

        public void RenderObjectToTexture(Transform root, RenderTexture target, Vector3 euler, float distance,
            Vector3 offset)
        {
            Transform tmp = Instantiate(root, transform);
            tmp.localPosition = Vector3.zero;
            tmp.localRotation = Quaternion.identity;

            // Builds the combined world bounds of all renderers, starting from the first one. With
            // no renderers, b stays empty at the origin. Each renderer is also moved onto the UI
            // layer for this render.
            Renderer[] renderers = tmp.GetComponentsInChildren<Renderer>();
            Bounds b = new Bounds();
            int uiLayer = LayerMask.NameToLayer("UI");
            for (int i = 0; i < renderers.Length; i++)
            {
                if (i == 0)
                {
                    b = renderers[0].bounds;
                }
                else
                {
                    b.Encapsulate(renderers[i].bounds);
                }

                renderers[i].gameObject.layer = uiLayer;
            }

            // Moves the copy so the centre of its bounds sits on this object's position; the
            // camera framing below is built around that point.
            tmp.Translate(transform.position - b.center, Space.World);
            float boundsSize = b.size.magnitude;

            Camera camera = renderView[3];
            camera.targetTexture = target;
            target.antiAliasing = 4;

            camera.transform.localRotation = Quaternion.Euler(euler);
            camera.transform.localPosition = offset;
            // Moves the camera back along its own view axis by boundsSize * distance. With a
            // bounds diagonal of 2, a distance of 3 and a zero offset, it sits 6 units back. The
            // far clip becomes 12 and the near clip 4, and the object, about 1 unit around its
            // centre, lies 5 to 7 units away.
            camera.transform.Translate(0, 0, -boundsSize * distance, Space.Self);
            camera.farClipPlane = boundsSize * 1.5f * (1 + distance);
            camera.nearClipPlane = Mathf.Max(0.01f, (distance - 1) * boundsSize);

            camera.Render();

            // Destroy takes effect at the end of the frame, so the copy is deactivated first to
            // keep it out of any later render in this frame.
            tmp.gameObject.SetActive(false);
            Destroy(tmp.gameObject);
        }
        
        public void RenderPortraitForReplay(BikeEngine bike, Action<Texture> callback)
        {
            _portraitForReplay.RenderPortraitForReplay(bike, callback);
        }

        /// <summary>
        /// Starts with the studio light hidden; mainLights is still empty here, so no other light
        /// is touched.
        /// </summary>
        private void Start()
        {
            ActivateStudioLight(false);
        }

        /// <summary>
        /// Passing true disables every active light found in the scene and remembers it. Passing
        /// false re-enables only the remembered lights, so a false call made twice, or before any
        /// true call, just hides the studio light.
        /// </summary>
        private void ActivateStudioLight(bool state)
        {
            if (state)
            {
                mainLights = FindObjectsOfType<Light>();
                foreach (var l in mainLights)
                {
                    l.enabled = false;
                }

                studioLight.gameObject.SetActive(true);
            }
            else
            {
                foreach (var l in mainLights)
                {
                    l.enabled = true;
                }

                studioLight.gameObject.SetActive(false);
            }
        }
    }
}
