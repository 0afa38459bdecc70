/*
 * Error kinds for DOM operations on the SVG document, numbered from zero in declaration order.
 */
namespace SVGImporter.Document
{
	public enum DOMExceptionType
	{
		IndexSizeErr,
		DomstringSizeErr,
		HierarchyRequestErr,
		WrongDocumentErr,
		InvalidCharacterErr,
		NoDataAllowedErr,
		NoModificationAllowedErr,
		NotFoundErr,
		NotSupportedErr,
		InuseAttributeErr,
		InvalidStateErr,
		SyntaxErr,
		InvalidModificationErr,
		NamespaceErr,
		InvalidAccessErr
	}
}
