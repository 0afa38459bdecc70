/*
 * Error kinds for a wrong type, an invalid value or a matrix that cannot be inverted.
 */
namespace SVGImporter.Document
{
    public enum SVGExceptionType
    {
        WrongType,
        InvalidValue,
        MatrixNotInvertable   
    }
}
