/*
 * Enums for SVG presentation attributes: clip-path and gradient coordinate units, clip and fill
 * rules, display and overflow.
 */
namespace SVGImporter.Rendering
{
	
	public enum SVGClipPathUnits
	{
		UserSpaceOnUse,
		ObjectBoundingBox
	}
	
	public enum SVGClipRule
	{
		/// <summary>
		/// These members, like those of SVGOverflow, use the lowercase spelling of the attribute
		/// values.
		/// </summary>
		nonzero,
		evenodd
	}
	
	public enum SVGDisplay
	{
        Inline,
		Block,
        Flex,
        InlineBlock,
        InlineFlex,
        InlineTable,
        ListItem,
        RunIn,
        Table,
        TableCaption,
        TableColumnGroup,
        TableHeaderGroup,
        TableFooterGroup,
        TableRowGroup,
        TableCell,
        TableColumn,
        TableRow,
        None
	}
	
	public enum SVGFillRule
	{
		NonZero,
		EvenOdd
	}

    /// <summary>
    /// Backed by ushort rather than int.
    /// </summary>
    public enum SVGGradientUnit : ushort
    {
        UserSpaceOnUse,
        ObjectBoundingBox
    }
    
	public enum SVGOverflow
	{
		visible,
		hidden,
		scroll,
        auto
	}
}
