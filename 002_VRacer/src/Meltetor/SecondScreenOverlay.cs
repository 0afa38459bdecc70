/*
 * On QuestPC targets, mirrors the VR main camera onto this canvas's RawImage through an extra
 * camera that renders into a RenderTexture. Start destroys the object when the target type, the
 * captureConfig.json file beside the data folder, or its enabled flag rules it out. Otherwise it
 * sizes the texture from the screen height and the configured aspect, creates the camera and
 * enables the canvas. Update reattaches that camera to VRMainCamera.Main every frame, copying its
 * clip planes and culling mask but using the configured vertical field of view.
 */
using Meltetor.VR;
using Newtonsoft.Json;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityEngine.XR;

namespace Meltetor
{
    public class SecondScreenOverlay : JMonoBehaviour
    {
        [Serializable]
        public class Config
        {
            public MainScreenDisplay mainScreen = new MainScreenDisplay();
        }

        [Serializable]
        public class MainScreenDisplay
        {
            /// <summary>
            /// Newtonsoft keeps these initial values for any field the JSON leaves out.
            /// </summary>
            public bool enabled = true;
            public float aspect = 0.5f;
            public float verticalFieldOfView = 30;
            public string userName = "QuestPC";
        }

        public RawImage img;
        public Config config;
        private Camera _view;

        void Start()
        {
            if (Globals.Settings.target.type != ServerType.QuestPC)
            {
                Destroy(gameObject);
                return;
            }

            string p = UnityEngine.Application.dataPath + "/../captureConfig.json";
            if (!File.Exists(p))
            {
                Debug.LogError("No config file found:" + p);
                Destroy(gameObject);
                return;
            }

            try
            {
                config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(p));
            }
            catch
            {
                Debug.LogError("Unable to deserialized file:" + p);
            }

            if (!config.mainScreen.enabled)
            {
                Destroy(gameObject);
                return;
            }

            img.GetComponent<AspectRatioFitter>().aspectRatio = config.mainScreen.aspect;

            // Width is screen height times aspect, for example a height of 1080 with aspect 0.5
            // gives 540x1080, with a 24-bit depth buffer.
            RenderTexture tex = new RenderTexture(Mathf.RoundToInt(Screen.height * config.mainScreen.aspect), Screen.height, 24);
            tex.antiAliasing = 4;
            img.texture = tex;

            _view = new GameObject("_PCMainScreenView").AddComponent<Camera>();
            _view.gameObject.AddComponent<UniversalAdditionalCameraData>().renderPostProcessing = true;
            _view.targetTexture = tex;
            GetComponent<Canvas>().enabled = true;
        }

        void Update()
        {
            Camera c = VRMainCamera.Main;

            // Reparenting every frame keeps the view following the main camera, even if
            // VRMainCamera.Main changes.
            _view.transform.parent = c.transform;
            _view.transform.localPosition = Vector3.zero;
            _view.transform.localRotation = Quaternion.identity;
            _view.farClipPlane = c.farClipPlane;
            _view.nearClipPlane = c.nearClipPlane;
            _view.cullingMask = c.cullingMask;
            _view.fieldOfView = config.mainScreen.verticalFieldOfView;

        }
    }
}
