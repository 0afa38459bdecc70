// Stand-in for SVGImporter.SVGAsset (SVG Importer package), written for this project: plain, an
// imported SVG file.
using UnityEngine;

namespace SVGImporter
{
    public class SVGAsset : ScriptableObject
    {
    }
}
