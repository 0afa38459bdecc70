// This class allows smoothly blending between all main pose roots with a specified
// time to slerp the rotations and lerp the positions.
// NOTE: This script has to run LATE UPDATE due to fingerControllers

using UnityEngine;
using System.Collections.Generic;
using Meltetor.StateMachines;
using System.Linq;
using RootMotion.FinalIK;

// Blends between predefined IKPose roots, adding 2 extra poses to allow lateral leaning recognition
public class IKPoseBlender : JMonoBehaviour {
    FullBodyBipedIK _ik;
    public float maxTransitionTime = 0.5f; // Max time to Slerp between the poses
    public float maxTransitionTimeOnStartLine = 10; // Max time to Slerp between the poses
    public float blendRefreshThreshold = 0.02f; // If currently used values are this close to our new target, we don't update that pose (needed for player)
    public Transform head; // Look at target
    /// <summary>
    /// This is the per-frame slerp factor for the head while racing; 0.05 is used otherwise.
    /// </summary>
    float headIkDamp = 0.01f;
    public float headIkRange = 5;
    Vector3 _headTarget; // Look at target
    public float fingerAngle = 60; // Finger angle to be used
    public bool processBlending = true;

    /// <summary>
    /// Start looks these up by name under the parent and overwrites any inspector values.
    /// </summary>
    public IKPoseRoot forward, forwardRight, straight, straightRight;

    // Fingers should be turned off on custom skins
    public bool blendFingers = false;
    public float ikSizeOnScreen = 25; // Bounds of the IK character.

    public Transform[] upperArms; // Arm length will be lerped when turning

    public Transform ikPrefab;
    /// <summary>
    /// _blend is the final pose that drives the solver. _blendForward holds the forward-lean blend.
    /// Both are clones of the forward root.
    /// </summary>
    IKPoseRoot _blend;
    IKPoseRoot _blendForward;
    /// <summary>
    /// The left poses are mirrored clones of the right ones, built in Start.
    /// </summary>
    IKPose _forward, _forwardRight, _forwardLeft, _straight, _straightLeft, _straightRight; // Poses, outputs
    IKPose _pose, _poseForward;
    List<IKPoseRoot> _garbage = new List<IKPoseRoot>(); // IK objects parented to this transform will be deleted when this object gets destroyed

    // Slerp method specific
    IKPoseRoot _puppetRoot;
    IKPuppetPose _puppet;
    [Range(-2, 1)]
    public float steeringForward = 0;
    [Range(-1, 1)]
    public float steeringSides = 0;
    [Range(0, 1)]
    public float usePuppet;
    [SerializeField]
    [Range(-2, 2)]
    float _steeringSidesInternal;
    /// <summary>
    /// These are smoothed copies of the steering inputs, moved toward them by RefreshValue. The
    /// sides value is clamped to -1..1; the forward value is not.
    /// </summary>
    [Range(-2, 2)]
    [SerializeField]
    float _steeringForwardInternal = 0.5f;

    // Auto playing biker
    public int debugState = 0;
    public int debugIkProcess = 0;

    // Arm separation (AR)
    public Transform reparentHandsToAfterPoseCreation;

    GameObject _bikerSkin;
    StateMachine _gameState;
    BikeEngine _bike;
    public Vector3 debugHeadEuler;
    public float armStretchFactor = 1;

    private void OnEnable() {
        // Cancelling first keeps a single SetRandomTargetPosition timer chain alive across disable
        // and enable.
        CancelInvoke("SetRandomTargetPosition");
        _gameState = StateManager.Instance.GetStateMachine("game");
        if (_bike == null) {
            _bike = GetComponentInParent<BikeEngine>();
        }
        if (head != null)
            SetRandomTargetPosition();
    }

    private void OnDestroy() {
        // The cloned pose roots live under the parent of the source poses, not under this object,
        // so they must be destroyed here.
        for (int i = 0; i < _garbage.Count; i++) {
            if (_garbage[i] != null)
                Destroy(_garbage[i].gameObject);
        }
        _garbage.Clear();
    }

    void Start() {
        var rendrs = transform.GetComponentsInChildren<SkinnedMeshRenderer>();
        var headTracker = Globals.MainBike.GetComponent<BikeHeadTracker>();
        var arr = new List<SkinnedMeshRenderer>();
        // Enabled skinned meshes whose names contain "body" are passed to the head tracker. The
        // last one found is kept as _bikerSkin.
        foreach (var r in rendrs) {
            if (r.enabled) {
                // We can turn off all child meshes
                if (r.name.ToLower().Contains("body")) {
                    _bikerSkin = r.gameObject;
                    if (headTracker) {
                        arr.Add(r);
                    }
                }
            }
        }
        if (headTracker) {
            headTracker.SetBiker(arr);
        }
        var ik = Instantiate(ikPrefab, transform);
        _ik = GetComponent<FullBodyBipedIK>();

        // Create a blending pose
        forward = Find(transform.parent, "IK_Forward");
        forwardRight = Find(transform.parent, "IK_ForwardRight");
        straight = Find(transform.parent, "IK_Straight");
        straightRight = Find(transform.parent, "IK_StraightRight");

        // The clones share the source poses' parent, so their markers sit in the same space as the
        // markers they are blended from.
        _blend = Instantiate(forward, forward.transform.parent);
        _blend.transform.name = "Blend";

        _blendForward = Instantiate(forward, forward.transform.parent);
        _blendForward.transform.name = "BlendForward";

        _garbage.Add(_blend);
        _garbage.Add(_blendForward);

        _pose = new IKPose(_blend);
        _poseForward = new IKPose(_blendForward);
        _forward = new IKPose(forward);
        _straight = new IKPose(straight);
        _straightRight = new IKPose(straightRight);

        // These are the poses with IK targets related to this skeleton
        var flip = Instantiate(straightRight, straightRight.transform.parent);
        flip.transform.name = "IK_StraightLeft";
        _straightLeft = new IKPose(flip, true);
        _garbage.Add(flip);

        flip = Instantiate(forwardRight, forwardRight.transform.parent);
        flip.transform.name = "IK_ForwardLeft";
        _forwardRight = new IKPose(forwardRight);
        _forwardLeft = new IKPose(flip, true);
        // Only _pose is bound to the solver; every other pose is just a source for blending.
        _pose.ApplyPose(_ik);
        _pose.blendFingers = blendFingers;
        _garbage.Add(flip);
       _puppetRoot = Instantiate(forward, forward.transform.parent);
        _puppetRoot.transform.name = "Puppet";
        _puppet = new IKPuppetPose(_puppetRoot);
        _garbage.Add(_puppetRoot);

        // Runs one blend and solver pass right away, before the hands are reparented.
        UpdateIK(true);
        if (reparentHandsToAfterPoseCreation != null) {
            _forward.ReparentHands(reparentHandsToAfterPoseCreation);
            _straight.ReparentHands(reparentHandsToAfterPoseCreation);
            _straightRight.ReparentHands(reparentHandsToAfterPoseCreation);
            _straightLeft.ReparentHands(reparentHandsToAfterPoseCreation);
            _forwardRight.ReparentHands(reparentHandsToAfterPoseCreation);
            _forwardLeft.ReparentHands(reparentHandsToAfterPoseCreation);
        }
    }

    // Updates the object at the end of Update() method. This is needed for some fingerControllers to allow frame-perfect fetching of finger transforms
    void LateUpdate() {
        UpdateIK(false);
    }

    IKPoseRoot Find(Transform t, string name) {
        // Inactive children are included. The first exact name match wins, and the result is null
        // if there is none.
        var all = t.GetComponentsInChildren<IKPoseRoot>(true);
        foreach (var a in all)
            if (a.name == name)
                return a;

        return null;
    }

    private void OnDrawGizmos() {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(_headTarget, Vector3.one * 0.1f);
    }

    public void EnablePuppet(bool state, float duration) {
        
    }

    /// <summary>
    /// While the bike is not running, this also picks random steering values. The head target is 5
    /// units ahead, offset sideways by up to headIkRange. The method reschedules itself every 1 to
    /// 3 s.
    /// </summary>
    public void SetRandomTargetPosition() {
        if(_bike != null) {
            if(_bike.CurrentMode != SpeedMode.Running) {
                steeringForward = Random.Range(0f, 0.5f);
                steeringSides = Random.Range(-0.3f, 0.3f);
            }
        }
        _headTarget = transform.TransformPoint(new Vector3(Random.Range(-headIkRange, headIkRange), 0, 5));
        Invoke("SetRandomTargetPosition", Mathf.Lerp(1, 3, Random.value));
    }


    Gears _gears;

    float[] _armLength;

    float stretchWeight = 0;

    // This will do the job
    bool UpdateIK(bool instant) {
        // The arms' rest lengths are read once, on the first call, from each upper arm's local Y.
        if(_armLength == null) {
            _armLength = new float[upperArms.Length];
            for(int i = 0; i < _armLength.Length; i++) {
                _armLength[i] = upperArms[i].localPosition.y;
            }

            _gears = GetComponentInParent<Gears>();
        }

        if(_gears != null) {
            // The weight moves 0.1 per frame toward 1 while CurrentSpeed is at least 1, and toward
            // 0 otherwise.
            stretchWeight = Mathf.MoveTowards(stretchWeight, _gears.CurrentSpeed >= 1 ? 1 : 0, 0.1f);
            // Only negative forward steering stretches the arms. For example, forward -2 with
            // weight 1 and factor 1 gives 1 - 1*1*(-2) = 3 times the rest length. Positive
            // steering gives 1.
            var armThrottleStretch = 1 - stretchWeight * armStretchFactor * Mathf.Min(steeringForward,0);
            for (int i = 0; i < _armLength.Length; i++) {
                upperArms[i].localPosition = armThrottleStretch * _armLength[i] * Vector3.up;
            }
        }

        if (head) {
            float damp = 0.05f;
            if(_bike != null && _bike.CurrentMode == SpeedMode.Running) {
                damp = headIkDamp;
                // While racing, the head looks at the track centre 10 segments ahead of the bike's
                // lap progress.
                _headTarget = Globals.Track.TrackInfo.Center(Mathf.FloorToInt(_bike.progress.ProgressOnLapInSegments + 10));
                var vdd = transform.InverseTransformPoint(_headTarget);
                // A target less than 1 unit in front in local space is pushed to z = 1, so it
                // stays ahead of the biker.
                if(vdd.z < 1) {
                    vdd.z = 1;
                    _headTarget = transform.TransformPoint(vdd);
                }
            }
            var snapshot = head.localRotation;
            head.LookAt(_headTarget, transform.up);
            // Slerping from the previous rotation by damp covers only that fraction of the
            // remaining turn each frame; 0.05 covers 5%.
            head.localRotation = Quaternion.Slerp(snapshot, head.localRotation, damp);
            if (usePuppet > 0) {
                var snapshot2 = head.localRotation;
                head.LookAt(_puppet.Look, transform.up);
                head.localRotation = Quaternion.Slerp(snapshot2, head.localRotation, usePuppet);
            }
        }
        
        // Don't process the pose if not needed
        if((usePuppet == 0) && Mathf.Max(Mathf.Abs(steeringSides - _steeringSidesInternal), Mathf.Abs(steeringForward - _steeringForwardInternal)) < blendRefreshThreshold) {
            return false;
        }

        // The slower start-line transition applies only to other bikes that are not racing, or
        // when no bike was found.
        float tra = _bike != null && (_bike.CurrentMode == SpeedMode.Running || _bike == Globals.MainBike)  ? maxTransitionTime : maxTransitionTimeOnStartLine;
        var delta = new Vector2(_steeringSidesInternal, _steeringForwardInternal);
        _steeringSidesInternal = Mathf.Clamp(RefreshValue(_steeringSidesInternal, steeringSides, tra), -1, 1);
        _steeringForwardInternal = RefreshValue(_steeringForwardInternal, steeringForward, tra);
        delta -= new Vector2(_steeringSidesInternal, _steeringForwardInternal);
        // This is true only if RefreshValue actually moved a smoothed value this frame.
        var needsRefreshIK = delta.sqrMagnitude > Mathf.Epsilon;

        // Hand rotation weights fade out as the puppet takes over.
        _ik.solver.leftHandEffector.rotationWeight = 1 - usePuppet;
        _ik.solver.rightHandEffector.rotationWeight = 1 - usePuppet;
        if (_pose != null) {
            // Blending
            if(usePuppet < 1 & needsRefreshIK) {
                // Positive side steering blends toward the right poses. Negative steering blends
                // toward the mirrored left poses with the sign flipped, so -0.4 takes 40% of the
                // left pose.
                if (_steeringSidesInternal >= 0) {
                    _poseForward.Blend(_forward, _forwardRight, _steeringSidesInternal);
                    _pose.Blend(_straight, _straightRight, _steeringSidesInternal);
                }
                else {
                    _poseForward.Blend(_forward, _forwardLeft, -_steeringSidesInternal);
                    _pose.Blend(_straight, _straightLeft, -_steeringSidesInternal);
                }
                // The straight result is mixed with the forward result by the forward value.
                // Forward values outside 0..1 extrapolate positions.
                _pose.Blend(_pose, _poseForward, _steeringForwardInternal);
            }

            if (usePuppet > 0) {
                _puppet.Update();
                _pose.Blend(_pose, _puppet, usePuppet);
            }
            else if(!blendFingers) {
                // With finger blending off, both hands take the shared fingerAngle, which
                // IKPlayerConnector tweens.
                _pose.Root.fingerAngle1 = fingerAngle;
                _pose.Root.fingerAngle2 = fingerAngle;
            }
            var snapshot = Quaternion.identity;
            if (head) {
                // The head rotation is saved around the solver update and restored afterward, so
                // the solver does not overwrite the look rotation computed above.
                snapshot = head.localRotation;
            }
            _ik.UpdateSolverExternal();
            if (head) {
                head.localRotation = snapshot;
            }
            return true;
        }
        return false;
    }

    // Smoothly approaches the selected target
    float RefreshValue(float previous, float current, float transitionTime) {
        // The step is capped at 0.013 s, so a long frame moves the value no further than a 0.013 s
        // frame would. transitionTime is the time needed to cover a change of 1.
        var delta = Mathf.Min(Time.unscaledDeltaTime, 0.013f);
        // For example, with transitionTime 0.5 each capped frame steps 0.026, so going from 0 to 1
        // takes about 39 frames. Within one step, the value snaps to the target.
        if (Mathf.Abs(previous - current) < delta / transitionTime) {
            return current;
        }
        else {
            return previous + ((previous < current ? 1: -1) * delta / transitionTime);
        }
    }
}
