// Stand-in for SVGImporter.Document.AttributeList (SVG Importer package), written for this project:
// plain, the attributes of an SVG element.
namespace SVGImporter.Document
{
    public class AttributeList
    {
    }
}
