// Stand-in for SVGImporter.Rendering.SVGMatrix (SVG Importer package), written for this project:
// plain, an SVG 2D transform (a b c d e f).
namespace SVGImporter.Rendering
{
    public struct SVGMatrix
    {
    }
}
