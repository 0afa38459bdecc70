using System.Security;
using UnityEngine;

namespace SVGImporter.ClipperLib
{
    /// <summary>
    /// Values follow position from 0, so existing ones stay stable only if new members are added at
    /// the end.
    /// </summary>
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor };
    public enum PolyType { ptSubject, ptClip };
    //By far the most widely used winding rules for polygon filling are
    //EvenOdd & NonZero (GDI, GDI+, XLib, OpenGL, Cairo, AGG, Quartz, SVG, Gr32)
    //Others rules include Positive, Negative and ABS_GTR_EQ_TWO (only in OpenGL)
    //see http://glprogramming.com/red/chapter11.html
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative };

    public enum JoinType { jtSquare, jtRound, jtMiter };
    /// <summary>
    /// The Closed kinds treat a path as closed. The Open kinds choose how the ends of an open path
    /// are capped.
    /// </summary>
    public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound };

    /// <summary>
    /// Internal, so not visible outside this assembly.
    /// </summary>
    internal enum EdgeSide { esLeft, esRight };
    internal enum Direction { dRightToLeft, dLeftToRight };
}
