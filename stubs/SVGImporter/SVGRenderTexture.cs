// Stand-in for SVGImporter.SVGRenderTexture (SVG Importer package, with the project's text-mesh
// helper), written for this project: plain; gives a render texture of the asked size, with nothing
// drawn in it.
using TMPro;
using UnityEngine;

namespace SVGImporter
{
    public static class SVGRenderTexture
    {
        /// <summary>A size x size texture named after the asset.</summary>
        public static RenderTexture RenderSVG(SVGAsset asset, int size)
        {
            RenderTexture rt = new RenderTexture(size, size, 0);
            if (asset != null) rt.name = asset.name;
            return rt;
        }

        /// <summary>A width x 128 texture for the text mesh.</summary>
        public static RenderTexture RenderTextMesh(TextMeshPro text, int width)
        {
            return new RenderTexture(width, 128, 0);
        }
    }
}
