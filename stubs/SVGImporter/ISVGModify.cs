// Stand-in for SVGImporter.ISVGModify (SVG Importer package), written for this project: the marker
// of components that modify an SVG renderer's layers; plain.
namespace SVGImporter
{
    public interface ISVGModify
    {
    }
}
