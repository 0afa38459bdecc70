/*
 * A MonoBehaviour that implements ITrackSequence by forwarding every member to a
 * FurnitureTestTrackSequence created on first use, so a test sequence can be placed in a scene.
 */
using UnityEngine;
using VRacer.TrackEditor.Furniture;

public class TrackSequenceTest : MonoBehaviour, ITrackSequence {

    private FurnitureTestTrackSequence _trackSequence;

    /// <summary>
    /// Created on the first call and reused afterwards; the constructor is its only setup.
    /// </summary>
    private ITrackSequence Get() {
        if(_trackSequence == null) {
            _trackSequence = new FurnitureTestTrackSequence();
        }
        return _trackSequence;
    }

    public float Length => Get().Length;

    public float FurnitureWallColliderSpacing => Get().FurnitureWallColliderSpacing;

    public float TrackHeight => Get().TrackHeight;

    /// <summary>
    /// C# binds default arguments to the static type at the call site, so calls made through
    /// ITrackSequence use that interface's defaults, not these.
    /// </summary>
    public void PositionAndOrientationFromBuiltTrack(Transform tr, float lengthOnTrack, Vector3 offset, bool worldUp = false, bool absoluteHeight = false, float height = 0, float side = 2) {
        Get().PositionAndOrientationFromBuiltTrack(tr, lengthOnTrack, offset, worldUp, absoluteHeight, height, side);
    }

    public Vector3 WorldPosition(float lengthOnTrack, Vector3 offset, float side = 2) {
        return Get().WorldPosition(lengthOnTrack, offset, side);
    }

    /// <summary>
    /// Chosen over the shorter overload only when a third Vector3 argument is passed.
    /// </summary>
    public Vector3 WorldPosition(float lengthOnTrack, Vector3 offset, Vector3 worldUpOffset, bool absoluteHeight = false, float height = 0, float side = 2) {
        return Get().WorldPosition(lengthOnTrack, offset, worldUpOffset, absoluteHeight, height, side);
    }
}
