/*
 * Draws a top-down minimap of the track with one dot per racer. Start bakes the track mesh once
 * into an orthographic render texture, sizes the map to the track's proportions and stores the
 * origin and scale that turn world positions into map coordinates, swapping axes when the track is
 * longer along z than x. LateUpdate grows the dot pool to the racer count and places each dot;
 * OnDestroy frees the baked texture.
 */
using System.Collections.Generic;
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class ReplayOverlayMiniMap : MonoBehaviour
    {
        public RawImage minimap;
        public Material minimapMaterial;
        public Image spotTemplate;
        public TextMeshProUGUI timer;

        private List<Image> _spots = new List<Image>();
        private Vector3 _minimapBottomLeft;
        private Vector3 _minimapScale;
        private float _width;

        private DisplayReplay _replayVR;
        private CineMachineReplayManagerBase _cinemachineManager;
        private bool _rotate;
        private static bool _hideInEditor;
        /// <summary>
        /// Replay opponents are used whenever the replay manager has any, otherwise the live race
        /// opponents.
        /// </summary>
        protected List<Opponent> List =>
            _replayManager.ReplayOpponents.Count > 0
                ? _replayManager.ReplayOpponents
                : JMonoSingleton<OpponentManager>.Instance.RaceOpponents;

        private IRaceReplayManager _replayManager;

        private void Start()
        {
            _replayManager = JServices.Get<IRaceReplayManager>();

            // The timer is removed on screen-space overlay canvases, so only other canvas modes
            // show it.
            if (timer != null && GetComponentInParent<Canvas>().renderMode == RenderMode.ScreenSpaceOverlay)
            {
                Destroy(timer.gameObject);
                timer = null;
            }

            RectTransform rt = minimap.GetComponent<RectTransform>();
            Renderer tracker = Globals.Track.trackCurve.GetComponent<MeshRenderer>();
            _width = rt.rect.width;
            // Example: bounds 100 in x and 300 in z rotate, putting the origin at min x and max z
            // with scale 300 across and 100 down; the ratio 3 makes the map height width / 3.
            _rotate = tracker.bounds.size.z > tracker.bounds.size.x;
            _minimapBottomLeft = _rotate
                ? new Vector3(tracker.bounds.min.x, tracker.bounds.min.y, tracker.bounds.max.z)
                : tracker.bounds.min;
            _minimapScale = _rotate
                ? new Vector3(tracker.bounds.size.z, tracker.bounds.size.y, tracker.bounds.size.x)
                : tracker.bounds.size;
            float ratio = _minimapScale.x / _minimapScale.z;
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _width / ratio);
            // Rendered at twice the displayed width.
            RenderTexture ortho = RenderOrthographic(tracker, (int)(_width * 2f));
            minimap.texture = ortho;
            spotTemplate.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Pressing F in the editor sets a static flag, so every minimap stays hidden for the
            // session.
            if (Application.isEditor && Input.GetKey(KeyCode.F))
            {
                _hideInEditor = true;
            }

            if (_hideInEditor)
            {
                // Climbs to the ancestor whose parent holds a Canvas and deactivates it.
                Transform ancestor = transform;
                while (ancestor.parent != null)
                {
                    ancestor = ancestor.parent;
                    if (ancestor.parent.GetComponent<Canvas>() != null)
                    {
                        ancestor.gameObject.SetActive(false);
                        return;
                    }
                }

            }
        }

        private void LateUpdate()
        {
            if (timer)
            {
                timer.text = Timer.Display(JMonoSingleton<TimeManager>.Instance.CurrentRaceTime);
            }

            List<Opponent> opponents = List;
            // Dots are only ever added; any beyond the racer count are disabled below.
            while (_spots.Count < opponents.Count)
            {
                Image img = Instantiate(spotTemplate, spotTemplate.transform.parent);
                img.gameObject.SetActive(true);
                _spots.Add(img);
            }

            for (int c = 0; c < opponents.Count; c++)
            {
                // A rank of 900 or more hides that racer's dot.
                if (opponents[c].rankInRace < 900)
                {
                    // Example without rotation: origin (0,0,0), scale 200, width 400, bike at
                    // (50,0,100) gives relative (0.25,0,0.5) and a dot at (100,200).
                    Vector3 relative = opponents[c].bike.transform.position - _minimapBottomLeft;
                    if (_rotate)
                    {
                        // World -z becomes map x and world x becomes map y, matching the origin
                        // taken at max z.
                        relative = new Vector3(-relative.z, relative.y, relative.x);
                    }

                    relative /= _minimapScale.x;
                    _spots[c].transform.localPosition = _width * new Vector3(relative.x, relative.z, 0);
                    _spots[c].enabled = true;
                }
                else
                {
                    _spots[c].enabled = false;
                }
            }

            if (_spots.Count > opponents.Count)
            {
                for (int c = opponents.Count; c < _spots.Count; c++)
                {
                    _spots[c].enabled = false;
                }
            }
        }

        void OnDestroy()
        {
            Destroy(minimap.texture);
        }


        /// <summary>
        /// Draws the mesh with minimapMaterial into a new ARGB32 texture, using a temporary
        /// orthographic camera above the bounds only for its view and projection matrices; the
        /// camera never renders and is destroyed at once. When the track is deeper in z than x, the
        /// camera yaws 90 degrees so the longer side stays the texture width, and orthographicSize
        /// is half the extent that maps to the texture height.
        /// </summary>
        private RenderTexture RenderOrthographic(Renderer model, int width)
        {
            float ratio = (model.bounds.size.x / model.bounds.size.z);
            // Not any ratio is possible, we verify
            bool rotate = ratio < 1f;
            if (rotate)
            {
                ratio = 1f / ratio;
            }


            RenderTexture renderTexture = new RenderTexture(width, (int)(width / ratio), 0, RenderTextureFormat.ARGB32);
            renderTexture.name = "VRacer_ReplayMinimap";


            Camera camera = new GameObject("tmp").AddComponent<Camera>();
            camera.transform.position = new Vector3(model.bounds.center.x,
                model.bounds.max.y + 1,
                model.bounds.center.z);
            camera.transform.Rotate(90, rotate ? 90 : 0, 0);
            camera.orthographic = true;

            camera.orthographicSize =
                ((rotate ? model.bounds.size.x : model.bounds.size.z)) / 2f;

            camera.nearClipPlane = 0.5f;
            // The camera sits one unit above the top, so near 0.5 and far size.y + 2 cover the
            // whole height of the mesh.
            camera.farClipPlane = model.bounds.size.y + 2;
            camera.targetTexture = renderTexture;
            camera.gameObject.SetActive(false);

            CommandBuffer commandBuffer = new CommandBuffer();
            commandBuffer.SetRenderTarget(renderTexture);
            commandBuffer.SetViewProjectionMatrices(camera.worldToCameraMatrix, camera.projectionMatrix);

            camera.targetTexture = null;

            // Draws submesh 0 with pass 0 of the material.
            commandBuffer.DrawMesh(model.GetComponent<MeshFilter>().sharedMesh, model.transform.localToWorldMatrix,
                minimapMaterial,
                0, 0);

            Graphics.ExecuteCommandBuffer(commandBuffer);
            DestroyImmediate(camera.gameObject);

            return renderTexture;
        }
    }
}
