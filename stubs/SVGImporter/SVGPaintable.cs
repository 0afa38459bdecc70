// Stand-in for SVGImporter.Rendering.SVGPaintable (SVG Importer package), written for this project:
// plain, the fill and stroke of an SVG element.
namespace SVGImporter.Rendering
{
    public class SVGPaintable
    {
    }
}
