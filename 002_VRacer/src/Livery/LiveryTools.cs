/*
 * Declares shared livery types: a renderable decal item, a pointer pose given as position and
 * rotation, and the editor's tool choices.
 */
using UnityEngine;

namespace Livery
{
    public interface IRenderDecalItem
    {
        int Id { get; }
        bool UseColor { get; }
        string Data { get; }
    }

    public interface ISmoothPointer
    {
        Vector3 PointerOrigin { get; }
        Quaternion PointerDirection { get; }
    }

    public enum Tool
    {
        None = 0,
        Paint,
        Decal,
        Text
    }
}
