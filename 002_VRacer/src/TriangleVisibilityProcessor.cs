/// <summary>
/// Plain class with no members, so it holds no state and does nothing.
/// </summary>
public class TriangleVisibilityProcessor
{
}
