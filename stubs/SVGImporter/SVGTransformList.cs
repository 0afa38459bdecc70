// Stand-in for SVGImporter.Rendering.SVGTransformList (SVG Importer package), written for this
// project: plain.
namespace SVGImporter.Rendering
{
    public class SVGTransformList
    {
    }
}
