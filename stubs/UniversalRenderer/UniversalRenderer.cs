// Stand-in for UnityEngine.Rendering.Universal.UniversalRenderer (the project's customized URP),
// written for this project: plain; only the static switches the framework sets.
namespace UnityEngine.Rendering.Universal
{
    public sealed class UniversalRenderer
    {
        /// <summary>Colour grading in the forward pass.</summary>
        public static bool meltetorColorGrading;

        /// <summary>ACES colour grading in the forward pass.</summary>
        public static bool meltetorColorGradingACES;

        /// <summary>The full post-processing pass.</summary>
        public static bool meltetorRenderPost;
    }
}
