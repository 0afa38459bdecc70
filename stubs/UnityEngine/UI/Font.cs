// Stand-in for UnityEngine.Font and the text enums FontStyle, HorizontalWrapMode and
// VerticalWrapMode (Unity engine), written for this project: plain values; no glyphs are made.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal
    }

    public enum HorizontalWrapMode
    {
        Wrap
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public class Font : Object
    {
    }
}
