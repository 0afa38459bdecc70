using UnityEngine;

/// <summary>
/// Only the base pose behaviour is present, so Update and Look act on the plain pose and on _h.
/// </summary>
public class IKPuppetPose : IKPose {
    Transform _chest;
    Transform _lh, _rh; // Mirror hand receivers of player (hands to be followed)

    Transform _h; // Places that respond to the player

    bool _isPlayer;

    PlayerObserver _observer; // Scene-defined observer

    /// <summary>
    /// _h is never assigned in this class, so reading Look here throws.
    /// </summary>
    public Vector3 Look {
        get {
            return _h.position;
        }
    }

    Vector3 _shoulderPosition = new Vector3(0.25f, 0, 0);
    Vector3 _chestPosition = new Vector3(0, 1.2f, 0.2f);

    float _chestToHeadHeight = 0.1f;
    float _chestRotationLimitAngle = 100;

    public IKPuppetPose(IKPoseRoot root):base(root) {
    }
}
