// Stand-in for UnityEngine.Font and the text enums FontStyle, TextAnchor, HorizontalWrapMode and
// VerticalWrapMode (Unity engine), written for this project: plain values; no glyphs are made.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum HorizontalWrapMode
    {
        Wrap,
        Overflow
    }

    public enum VerticalWrapMode
    {
        Truncate,
        Overflow
    }

    public class Font : Object
    {
        public Font() { }

        public Font(string name) { this.name = name; }
    }
}
