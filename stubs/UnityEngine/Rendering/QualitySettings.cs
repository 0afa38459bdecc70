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
        All = 2
    }

    public static class QualitySettings
    {
        private static readonly string[] DefaultNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        private static string[] s_Names;
        private static RenderPipelineAsset[] s_Assets;
        private static int s_Level;

        static QualitySettings() { Reset(); }

        public static string[] names { get { return (string[])s_Names.Clone(); } }

        public static int GetQualityLevel() { return s_Level; }

        public static void SetQualityLevel(int index)
        {
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        }

        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index)
        {
            if (index < 0 || index >= s_Assets.Length) throw new IndexOutOfRangeException("Quality level " + index + " does not exist.");
            return s_Assets[index];
        }

        /// <summary>The current level's render pipeline asset.</summary>
        internal static RenderPipelineAsset renderPipeline
        {
            get { return s_Assets[s_Level]; }
        }

        public static ShadowQuality shadows { get; set; }

        private static RenderPipelineAsset NewAsset(string levelName)
        {
            UniversalRenderPipelineAsset a = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
            a.name = "URP " + levelName;
            return a;
        }

        /// <summary>The default levels, each with a new URP asset; the last one is current.</summary>
        internal static void Reset()
        {
            s_Names = (string[])DefaultNames.Clone();
            s_Assets = new RenderPipelineAsset[s_Names.Length];
            for (int i = 0; i < s_Names.Length; i++) s_Assets[i] = NewAsset(s_Names[i]);
            s_Level = s_Names.Length - 1;
            shadows = ShadowQuality.All;
        }
    }
}
