// Stand-in for UnityEngine.QualitySettings (Unity engine), written for this project: plain, keeps
// the levels (each with its own render pipeline asset), the current level and the settings.
using System;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable = 0,
        HardOnly = 1,
        All = 2
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public static class QualitySettings
    {
        private static readonly string[] DefaultNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        private static string[] s_Names;
        private static RenderPipelineAsset[] s_Assets;
        private static int s_Level;

        public static event Action<int, int> activeQualityLevelChanged;

        static QualitySettings() { Reset(); }

        public static string[] names { get { return (string[])s_Names.Clone(); } }

        public static int count { get { return s_Names.Length; } }

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            int level = Mathf.Clamp(index, 0, s_Names.Length - 1);
            if (level == s_Level) return;
            int previous = s_Level;
            s_Level = level;
            if (activeQualityLevelChanged != null) activeQualityLevelChanged(previous, level);
        }

        public static void IncreaseLevel() { IncreaseLevel(false); }
        public static void IncreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(s_Level + 1, applyExpensiveChanges); }
        public static void DecreaseLevel() { DecreaseLevel(false); }
        public static void DecreaseLevel(bool applyExpensiveChanges) { SetQualityLevel(s_Level - 1, applyExpensiveChanges); }

        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index)
        {
            if (index < 0 || index >= s_Assets.Length) throw new IndexOutOfRangeException("Quality level " + index + " does not exist.");
            return s_Assets[index];
        }

        /// <summary>The current level's render pipeline asset.</summary>
        public static RenderPipelineAsset renderPipeline
        {
            get { return s_Assets[s_Level]; }
            set { s_Assets[s_Level] = value; }
        }

        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; }
        public static float lodBias { get; set; }
        public static int maximumLODLevel { get; set; }
        public static int pixelLightCount { get; set; }
        public static float shadowDistance { get; set; }
        public static ShadowQuality shadows { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static int masterTextureLimit { get; set; }
        public static int globalTextureMipmapLimit { get; set; }
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static bool billboardsFaceCameraPosition { get; set; }
        public static int asyncUploadTimeSlice { get; set; }
        public static int asyncUploadBufferSize { get; set; }

        /// <summary>Replaces the levels (the host's call): one asset per name, a new URP asset where none is given.</summary>
        internal static void SetLevels(string[] levelNames, RenderPipelineAsset[] assets, int current)
        {
            if (levelNames == null || levelNames.Length == 0) throw new ArgumentException("At least one quality level is needed.");
            s_Names = (string[])levelNames.Clone();
            s_Assets = new RenderPipelineAsset[s_Names.Length];
            for (int i = 0; i < s_Names.Length; i++)
            {
                RenderPipelineAsset a = assets != null && i < assets.Length ? assets[i] : null;
                s_Assets[i] = a != null ? a : NewAsset(s_Names[i]);
            }
            s_Level = Mathf.Clamp(current, 0, s_Names.Length - 1);
        }

        private static RenderPipelineAsset NewAsset(string levelName)
        {
            UniversalRenderPipelineAsset a = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            a.name = "URP " + levelName;
            return a;
        }

        internal static void Reset()
        {
            SetLevels(DefaultNames, null, DefaultNames.Length - 1);
            antiAliasing = 0;
            vSyncCount = 1;
            lodBias = 1f;
            maximumLODLevel = 0;
            pixelLightCount = 4;
            shadowDistance = 150f;
            shadows = ShadowQuality.All;
            anisotropicFiltering = AnisotropicFiltering.Enable;
            masterTextureLimit = 0;
            globalTextureMipmapLimit = 0;
            softParticles = false;
            realtimeReflectionProbes = true;
            billboardsFaceCameraPosition = true;
            asyncUploadTimeSlice = 2;
            asyncUploadBufferSize = 16;
        }
    }
}
