/*
 * Acts as the registered IPerformanceManager service. It maps a performance level to a frame-rate
 * target, the URP additional-light limit, a global shader flag and the VR post-process mode. It
 * also switches the application frame rate between menu and in-game values. Setting the level only
 * stores the in-game target; the frame rate changes the next time InGameFPS is set. Light, shadow
 * and render-scale changes are written to the URP asset of the active quality level.
 */
using Meltetor;
using Meltetor.VR;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR;

namespace Meltetor
{
    public class PerformanceManager : JMonoBehaviour, IService, IPerformanceManager
    {
        /// <summary>
        /// Global shader float, set to 1 at Low and to 0 at Medium and High.
        /// </summary>
        public const string IS_QUEST2_SHADER = "_IsQuest2";
        public List<Shader> highQuality;
        public Shader lowQuality;

        [SerializeField] private bool _inGameFPS;
        [SerializeField, Range(0.1f, 1)] private float lowRenderScale = 0.85f;

        public int menuFPS = 72;
        public int inGameFPS = 90;
        /// <summary>
        /// In-game frame rate chosen by the level setter: menuFPS for Low, inGameFPS otherwise.
        /// </summary>
        private int _targetInGameFPS = 90;
        private bool _noLights;
        /// <summary>
        /// URP additional-light limit saved before lights are turned off and restored when they
        /// come back on.
        /// </summary>
        private int _lightCount;
        [SerializeField] private PerformanceLevel _currentLevel = PerformanceLevel.Medium;

        public PerformanceLevel CurrentLevel
        {
            get => _currentLevel;
            set
            {
                _currentLevel = value;
                // HighFPS has no case here, so it is only stored and logged. Medium and High leave
                // NoDynamicLights as it was.
                switch (_currentLevel)
                {
                    case PerformanceLevel.Low:
                        _targetInGameFPS = menuFPS;
                        NoDynamicLights = true;
                        Shader.SetGlobalFloat(IS_QUEST2_SHADER, 1);
                        JServices.Get<IVRRendering>().PostProcessMode = PostProcessMode.OFF;
                        break;

                    case PerformanceLevel.Medium:
                        _targetInGameFPS = inGameFPS;
                        Shader.SetGlobalFloat(IS_QUEST2_SHADER, 0);
                        JServices.Get<IVRRendering>().PostProcessMode = PostProcessMode.Ultra_Performance;
                        break;

                    case PerformanceLevel.High:
                        _targetInGameFPS = inGameFPS;
                        Shader.SetGlobalFloat(IS_QUEST2_SHADER, 0);
                        JServices.Get<IVRRendering>().PostProcessMode = PostProcessMode.Standard;
                        break;
                }
                JLog("Current performance level=" + _currentLevel.ToString());
            }
        }

        public bool InGameFPS
        {
            get => _inGameFPS;
            set
            {
                // Writes straight to Application.targetFrameRate; e.g. at Low both choices give
                // menuFPS, which is 72 by default.
                var fps = value ? _targetInGameFPS : menuFPS;
                JLog("Switch FPS to " + fps.ToString());
                Application.targetFrameRate = fps;
            }
        }

        public bool NoDynamicLights
        {
            get => _noLights;
            set
            {
                // The limit is saved only while lights are on, so setting true twice keeps the
                // real count instead of 0. For example, 4 is saved, the limit goes to 0, and
                // setting false restores 4.
                if (!_noLights)
                {
                    _lightCount = urpAsset.maxAdditionalLightsCount;
                }

                _noLights = value;
                urpAsset.maxAdditionalLightsCount = _noLights ? 0 : _lightCount;
            }
        }

        /// <summary>
        /// The as cast yields null when the pipeline asset of the active quality level is not a URP
        /// asset.
        /// </summary>
        protected UniversalRenderPipelineAsset urpAsset => QualitySettings.GetRenderPipelineAssetAt(QualitySettings.GetQualityLevel()) as UniversalRenderPipelineAsset;

        void Awake()
        {
            // Builds always start at Medium; only the editor keeps the serialized level. The
            // setter fetches IVRRendering, so that service must be available before this Awake.
            CurrentLevel = Application.isEditor ? _currentLevel : PerformanceLevel.Medium;
            InGameFPS = false;
            RegisterService();
        }

        public void RegisterService()
        {
            JServices.Register<IPerformanceManager>(this);
        }

        private void OnDestroy()
        {
            // Puts the saved light limit back on the URP asset, which outlives this object.
            NoDynamicLights = false;
            JServices.Unregister<IPerformanceManager>(this);
        }

        public void SwitchShaders(Transform root, List<Transform> discardList)
        {
            // CurrentLevel > 0 means any level above Low, so only Low walks the hierarchy.
            if (CurrentLevel > 0)
            {
                JLog("Switch Shaders on " + root.name + " discarded");
                return;
            }
            JLog("Switch shaders on " + root.name);

            // Includes inactive children; the set keeps each shared material once.
            var renderers = root.GetComponentsInChildren<Renderer>(true);
            var materials = new HashSet<Material>();
            foreach (var r in renderers)
            {
                foreach (var mat in r.sharedMaterials)
                {
                    if (!materials.Contains(mat))
                    {
                        materials.Add(mat);
                    }
                }
            }

            // Materials used anywhere under a discarded transform are removed, even when other
            // renderers under root share them.
            if (discardList != null)
                foreach (var obj in discardList)
                {
                    renderers = obj.GetComponentsInChildren<Renderer>(true);
                    foreach (var r in renderers)
                    {
                        foreach (var mat in r.sharedMaterials)
                        {
                            materials.Remove(mat);
                        }
                    }
                }

            foreach (var mat in materials)
            {
                SwitchShaders(mat);
            }
        }

        public void SwitchShaders(Material mat)
        {
            if (CurrentLevel > 0) return;

            if (mat != null && highQuality.Contains(mat.shader))
            {
                if (mat.shader != lowQuality)
                {
                }
            }
        }

        public void SetShadowResolution(int value)
        {
            urpAsset.mainLightShadowmapResolution = value;
        }

        public void SetEyeResolution(float value)
        {
            urpAsset.renderScale = value;
        }

        private float EyeTextureResolutionScale
        {
            set
            {
                XRSettings.renderViewportScale = value;
                JLog("renderViewportScale=" + XRSettings.renderViewportScale.ToString() + " res=" + XRSettings.eyeTextureWidth.ToString());
            }
        }

        /// <summary>
        /// The numeric values matter: checks such as CurrentLevel &gt; 0 rely on Low being 0.
        /// </summary>
        public enum PerformanceLevel
        {
            Low = 0,
            Medium = 1,
            High = 2,
            HighFPS = 3
        }

        /// <summary>
        /// Rendering profile names for the performance levels.
        /// </summary>
        public static class RenderingProfile
        {
            public const PerformanceLevel Low = PerformanceLevel.Low;
        }
    }
}
