/*
 * SVG element kinds the importer distinguishes: shapes, containers, gradients, definitions and
 * styling.
 */
namespace SVGImporter.Document
{
	public enum SVGNodeName
	{
		Rect,
		Line,
		Circle,
		Ellipse,
		PolyLine,
		Polygon,
        Path,
		SVG,
		G,
		LinearGradient,
		RadialGradient,
        ConicalGradient,
        Defs,
		Title,
		Desc,
		Stop,
		Symbol,
		ClipPath,
        Mask,
        Image,
        Use,
        Style
	}
}
