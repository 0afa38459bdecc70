// The host's part of the rendering stand-ins, written for this project and called only by start/
// and the tests: the quality levels a build has.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>Replaces the quality levels (names as in the project's quality settings); each gets its own
        /// render pipeline asset, a new URP asset where assets gives none.</summary>
        public static void SetQualityLevels(string[] names, int current, RenderPipelineAsset[] assets = null)
        {
            QualitySettings.SetLevels(names, assets, current);
        }
    }
}
