// Stand-in for SVGImporter.SVGLayer (SVG Importer package), written for this project: plain, one
// layer of a rendered SVG.
namespace SVGImporter
{
    public struct SVGLayer
    {
    }
}
