/*
 * Represents one body pose as a set of marker transforms, found by name among the direct children
 * of an IKPoseRoot. The markers are hooked into a FullBodyBipedIK solver as effector targets, bend
 * goals and a look-at target. A pose can be built mirrored for the left side, set from a blend of
 * two other poses with the same layout, or mirrored from one side onto the other at runtime.
 * Fingers are bent by setting joint angles directly from the angles stored on the root. Update and
 * Blend leave the hands alone until ApplyPose has set a solver.
 */
using UnityEngine;
using RootMotion.FinalIK;
using System.Collections.Generic;

public class IKPose {
    protected Transform[] effectors; // 0 - body, 1,2 - shoulders, 3,4 - thighs, 5, 6 - hands, 7,8 - feets
    public Transform[] chains; // 0 - left elbow, 1 - right elbow, 2 - left knee, 3 - right knee
    public Transform head; // Head look at target
    protected IKPoseRoot _root;

    public IKPoseRoot Root { get { return _root; } }

    // IK targets
    protected FullBodyBipedIK _ik;
    public bool blendFingers = true;
    bool _fingersNeedInit = true;

    Dictionary<Transform, Transform> _links = new Dictionary<Transform, Transform>();
    public Dictionary<Transform, Color> _colors = new Dictionary<Transform, Color>(); // Gizmo Colors

    // Creates a pose from IK pose root. Use mirror for left-sided poses.
    public IKPose(IKPoseRoot root, bool mirror = false) {
        _root = root;
        // The order matters: ApplyPose gives marker i to solver effector i purely by index.
        effectors = Map(root.transform, new string[] { "body", "l shoulder", "r shoulder", "l thigh", "r thigh", "l hand", "r hand", "l foot", "r foot" });
        chains = Map(root.transform, new string[] { "l elbow", "r elbow", "l knee", "r knee" });
        head = Map(root.transform, new string[] { "lookat" })[0];

        if (mirror) {
            for (int i = 0; i < effectors.Length; i++) {
                MirrorTransform(effectors[i]);
            }
            for (int i = 0; i < chains.Length; i++) {
                MirrorTransform(chains[i]);
            }

            // Flip left and right effectors
            for (int i = 1; i < effectors.Length; i+=2) {
                var t = effectors[i];
                effectors[i] = effectors[i + 1];
                effectors[i + 1] = t;
            }

            // Elbows (0,1) and knees (2,3) are swapped in the same way.
            for (int i = 0; i < chains.Length; i+=2) {
                var t = chains[i];
                chains[i] = chains[i + 1];
                chains[i + 1] = t;
            }

            MirrorTransform(head);
        }
    }

    void MirrorTransform(Transform t) {
        // Mirroring a transform onto itself flips it in place across its parent's local YZ plane.
        Mirror(t, t);
    }

    // Links names to the root object
    Transform[] Map(Transform root, string[] names) {
        Transform[] res = new Transform[names.Length];
        for (int i = 0; i < names.Length; i++) {
            for(int j = 0; j< root.transform.childCount; j++) {
                // The child name is lowercased and compared by prefix against the already
                // lowercase names, so "L Hand Target" matches "l hand". Only direct children are
                // searched, and the first match in child order wins.
                if (root.transform.GetChild(j).name.ToLower().StartsWith(names[i])) {
                    res[i] = root.transform.GetChild(j);
                    break;
                }
            }
            // A missing marker leaves a null in the array and logs an error instead of throwing.
            if(res[i] == null) {
                Debug.LogError("Can't find pose object = " + names[i]);
            }
        }

        return res;
    }

    // Allocates pose to IK solver
    public void ApplyPose(FullBodyBipedIK fbbik) {
        _ik = fbbik;
        var effectors = fbbik.solver.effectors;

        // Assign ik goals
        for (int i = 0; i < effectors.Length; i++) {
            // The loop runs over the solver's effector array, so that array and the marker array
            // line up by position.
            effectors[i].target = this.effectors[i];
            _colors[this.effectors[i]] = GetGizmoColor(this.effectors[i]);
        }

        var chain = fbbik.solver.chain;
        for (int i = 1; i < chain.Length; i++) {
            // Solver chain 0 is skipped, so markers 0 to 3 become the bend goals of chains 1 to 4,
            // the direction each elbow or knee bends toward.
            chain[i].bendConstraint.bendGoal = chains[i - 1];
            _colors[chains[i - 1]] = GetGizmoColor(chains[i - 1]);
        }

        var look = fbbik.gameObject.GetComponent<LookAtIK>();
        if (look != null) {
            look.solver.target = head;
        }
        _colors[head] = Color.cyan;
    }

    Color GetGizmoColor(Transform t) {
        // Names are checked case-sensitively here. For example, "L Knee" starts as red and is then
        // scaled by 0.3 to (0.3, 0, 0, 1).
        Color res = t.name.StartsWith("L") ? Color.red : t.name.StartsWith("R") ? Color.green : Color.blue;
        var f = 0.3f;
        if (t.name.Contains("Foot") || t.name.Contains("Knee") || t.name.Contains("Thigh")) {
            res = new Color(f* res.r, f * res.g, f * res.b, 1);
        }
        return res;
    }

    // Updates the pose for this object
    public virtual void Update() {
        if(_ik == null) {
            return;
        }

        // The right hand takes fingerAngle2 and the left hand takes fingerAngle1. Mirroring then
        // copies the first marker of each side pair onto the second, which is left onto right for
        // an unmirrored pose.
        UpdateHand(_ik.references.rightHand, _root.fingerAngle2);
        UpdateHand(_ik.references.leftHand, _root.fingerAngle1);
        if (_root.mirror) {
            MirrorEffectors();
        }
    }

    // Blend function that will Lerp positions and Slerp rotations
    Vector3 Lerp(Vector3 a, Vector3 b, float p) {
        // The result is a at p = 0 and b at p = 1. For example, p = 0.25 between 0 and 4 gives 1.
        // p is not clamped, so values outside 0..1 extrapolate.
        return p * b + (1-p) * a;
    }

    // Result will be the blend of poses "a" and "b"
    public void Blend(IKPose a, IKPose b, float p) {
        // a or b may be this pose itself, because each marker's source value is read before the
        // same marker is written.
        for (int i = 0; i < effectors.Length; i++) {
            effectors[i].position = Lerp(a.effectors[i].position, b.effectors[i].position, p);
            effectors[i].rotation = Quaternion.Slerp(a.effectors[i].rotation, b.effectors[i].rotation, p);
        }

        for (int i = 0; i < chains.Length; i++) {
            chains[i].position = Lerp(a.chains[i].position, b.chains[i].position, p);
            chains[i].rotation = Quaternion.Slerp(a.chains[i].rotation, b.chains[i].rotation, p);
        }
        // Only the head's local position is blended; its rotation is left unchanged.
        head.localPosition = Lerp(a.head.localPosition, b.head.localPosition, p);

        // This is for when fingers are idle (blendFingers = false)
        if (blendFingers || _fingersNeedInit) {
            _root.fingerAngle1 = Mathf.Lerp(a.Root.fingerAngle1, b.Root.fingerAngle1, p);
            _root.fingerAngle2 = Mathf.Lerp(a.Root.fingerAngle2, b.Root.fingerAngle2, p);
        }
        // Returning here leaves _fingersNeedInit set, so the first Blend after ApplyPose still
        // sets the fingers.
        if (_ik == null) {
            return;
        }

        if (blendFingers || _fingersNeedInit) {
            UpdateHand(_ik.references.rightHand, _root.fingerAngle2);
            UpdateHand(_ik.references.leftHand, _root.fingerAngle1);
        }

        _fingersNeedInit = false;
    }

    // Applies finger angles to left and right hand
    public static void HandPose(FullBodyBipedIK fbbik, float indexAngle, float fingerAngle, bool leftHand) {
        var ik = fbbik;
        var hand = leftHand ? ik.references.leftHand : ik.references.rightHand;
        // Child 0 (index finger) gets indexAngle and children 1 to 3 get fingerAngle. On each
        // finger and its first child, only the local X euler angle is replaced; Y and Z are kept.
        for(int i = 0; i < 4; i++) {
            var a = i == 0 ? indexAngle : fingerAngle;
            var ft = hand.GetChild(i);
            var angles = ft.localRotation.eulerAngles;
            angles.x = a;
            ft.localRotation = Quaternion.Euler(angles);

            var fa = ft.GetChild(0);
            angles = fa.localRotation.eulerAngles;
            angles.x = a;
            fa.localRotation = Quaternion.Euler(angles);
        }
    }

    // Applies finger angle to one specific hand
    private void UpdateHand(Transform hand, float fingerAngle1) {
        // Walks the same joints as HandPose, but applies one angle to all four fingers.
        for (int i = 0; i < 4; i++) {
            var ft = hand.GetChild(i);
            var angles = ft.localRotation.eulerAngles;
            angles.x = fingerAngle1;
            ft.localRotation = Quaternion.Euler(angles);

            var fa = ft.GetChild(0);
            angles = fa.localRotation.eulerAngles;
            angles.x = fingerAngle1;
            fa.localRotation = Quaternion.Euler(angles);
        }
    }

    // Mirrors effectors and bend goals
    public void MirrorEffectors() {
        // Pairs follow the constructor's layout: shoulders, thighs, hands and feet, then elbows
        // and knees. The body marker is never mirrored.
        for (int i = 1; i < effectors.Length; i += 2) {
            Mirror(effectors[i], effectors[i + 1]);
        }
        for (int i = 0; i < chains.Length; i += 2) {
            Mirror(chains[i], chains[i + 1]);
        }
    }

    // This creates a mirror transform
    private void Mirror(Transform a, Transform b) {
        // Negating the quaternion's X and W gives the same rotation as negating Y and Z, which
        // reflects across the parent's YZ plane. For example, the local position (0.3, 1, 0)
        // becomes (-0.3, 1, 0).
        b.localPosition = Vector3.Scale(a.localPosition, new Vector3(-1, 1, 1));
        b.localRotation = new Quaternion(a.localRotation.x * -1, a.localRotation.y, a.localRotation.z, a.localRotation.w * -1);
    }

    // For arm separation
    public void ReparentHands(Transform parent) {
        // Only markers whose names contain "hand" are moved, and their mesh renderers are hidden.
        foreach (var e in effectors) {
            if (e.name.ToLower().Contains("hand")) {
                e.parent = parent;
                if(e.GetComponent<MeshRenderer>() != null) {
                    e.GetComponent<MeshRenderer>().enabled = false;
                }
            }
        }
    }
}
