// Stand-in for SVGImporter.LibTessDotNet.Vec3 (LibTessDotNet in the SVG Importer package), written for
// this project: plain, a tessellator vertex position.
namespace SVGImporter.LibTessDotNet
{
    public struct Vec3
    {
    }
}
