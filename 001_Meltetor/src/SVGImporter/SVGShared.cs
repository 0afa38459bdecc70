namespace SVGImporter
{
    /// <summary>
    /// SVG format determines the output shader and mesh compression
    /// </summary>
    public enum SVGAssetFormat
    {
        Opaque, // using opaque geometry, opaque shader 
        Transparent, // don't allow compressed mesh, uses transparent shader with depth test on
        uGUI // compressed mesh with uGUI/Default shader
    }

	public enum SVGError
	{
		/// <summary>
		/// None is 0, so default(SVGError) means no error.
		/// </summary>
		None,
		Syntax, // invalid viewBox, width, height, invalid transformation
		CorruptedFile, // asset can't be opened (used in external loader)
		ClipPath, // defs must contain shapes, only first clip path is assigned no clipPath inheritance
		Symbol, // symbol must contain shapes
		Image, // seems a bad file, check why doesn't contain mesh
		Mask, // only first mask is assigned, masked attributes (fill,stroke)
        Unknown // unkown shapes, attributes
	}


    public enum SVGMeshCompression
    {
        /// <summary>
        /// Values rise with the level, from Off at 0 to High at 3.
        /// </summary>
        Off,
        Low,
        Medium,
        High
    }    

    public enum SVGShapeType
    {
        /// <summary>
        /// NONE is 0 and is the default for an unset field.
        /// </summary>
        NONE,
        FILL,
        STROKE,
        ANTIALIASING
    }

    public enum SVGUseGradients
    {
        /// <summary>
        /// Always is 0, so an unset field means Always.
        /// </summary>
        Always,
        Auto,
        Never
    }
}
