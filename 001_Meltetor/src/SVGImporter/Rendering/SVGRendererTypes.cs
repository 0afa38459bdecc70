/*
 * Fill, gradient and blend kinds for rendering, stored as byte-sized enums with explicit values
 * starting at zero.
 */
namespace SVGImporter.Rendering
{
    public enum FILL_TYPE : byte {
        SOLID = 0,
        GRADIENT = 1,
        TEXTURE = 2
    }

    public enum GRADIENT_TYPE : byte {
        LINEAR = 0,
        RADIAL = 1,
        CONICAL = 2
    }

    public enum FILL_BLEND : byte {
        OPAQUE = 0,
        ALPHA_BLENDED = 1,
        ADDITIVE = 2,
        MULTIPLY = 3
    }
}
