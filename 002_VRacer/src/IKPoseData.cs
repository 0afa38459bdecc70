/*
 * Stores one pose as 14 local positions and rotations: nine FinalIK effectors, four bend goals and
 * a look-at point. It also stores a finger curl angle for each hand. Blend mixes two poses; a
 * negative progress mirrors the second pose across x and swaps its left and right slots.
 * BlendOverrides pulls the pose toward transforms. Apply writes the pose either to the first 14
 * children of a transform or to a FullBodyBipedIK solver.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

[CreateAssetMenu(fileName = "IKPose", menuName = "VRacer/IKPose", order = 1)]
public class IKPoseData : ScriptableObject
{
    public Vector3[] positions;
    public Quaternion[] rotations;
    public float leftFingers;
    public float rightFingers;

    /// <summary>
    /// The order matters: Apply writes slot i to solver effector i.
    /// </summary>
    public static string[] effectors = new string[]
    {
        "body",
        "l shoulder",
        "r shoulder",
        "l thigh",
        "r thigh",
        "l hand",
        "r hand",
        "l foot",
        "r foot"
    };

    public static string[] chains = new string[]
    {
        "l elbow",
        "r elbow",
        "l knee",
        "r knee",
    };

    public static string[] head = new string[]
    {
        "lookat"
    };
    

    /// <summary>
    /// 9 effectors plus 4 chains plus 1 look-at make 14 slots.
    /// </summary>
    public const int length = 14;

/// <summary>
/// Maps a slot to its label, for example 3 to "l thigh", 10 to "r elbow" and 13 to "lookat".
/// </summary>
public static string GetName(int i)
    {
        if (i < 9) return effectors[i];
        if (i < 13) return chains[i - 9];
        return head[0];
    } 
    
    /// <summary>
    /// Every instance, including ones made with CreateInstance, starts with 14 zero vectors and
    /// all-zero quaternions.
    /// </summary>
    public IKPoseData()
    {
        positions = new Vector3[length];
        rotations = new Quaternion[length];
    }

    
    
    static Vector3 mirror = new Vector3(-1f,1f,1f);
    
    public void Blend(IKPoseData a, IKPoseData b, float progress)
    {
        // The sign of the clamped progress chooses between a plain blend (0..1) and a mirrored
        // blend (-1..0).
        float _progress = Mathf.Clamp(progress, -1f, 1f);

        for (int i = 0; i < length; i++)
        {
            if (_progress >= 0f)
            {
                positions[i] = Vector3.Lerp(a.positions[i], b.positions[i], _progress);
                rotations[i] = Quaternion.Slerp(a.rotations[i], b.rotations[i], _progress);
            }
            else
            {
                // The body and look-at slots are centered, so they mirror onto themselves.
                if (i == 0 || i == 13)
                {
                    positions[i] = Vector3.Lerp(a.positions[i], Vector3.Scale(b.positions[i],mirror), -_progress);
                    // Negating x and w of a quaternion reflects the rotation across the YZ plane,
                    // which matches flipping the position's x.
                    rotations[i] = Quaternion.Slerp(a.rotations[i], 
                        new Quaternion(b.rotations[i].x * -1f,b.rotations[i].y,b.rotations[i].z, b.rotations[i].w * -1f), -_progress);
                }
                else
                {
                    // Odd slots pair with the next slot and even slots with the previous one: 1↔2,
                    // 3↔4, 5↔6, 7↔8, 9↔10, 11↔12. For example, slot 5 (l hand) takes b's slot 6,
                    // mirrored.
                    int i_rhs = (i % 2 == 1 ? i+1:i-1);
                    positions[i] = Vector3.Lerp(a.positions[i], Vector3.Scale(b.positions[i_rhs],mirror), -_progress);
                    rotations[i] = Quaternion.Slerp(a.rotations[i], 
                        new Quaternion(b.rotations[i_rhs].x * -1f,b.rotations[i_rhs].y,b.rotations[i_rhs].z, b.rotations[i_rhs].w * -1f), -_progress);
                }
            }
        }

        // Finger curl blends by the magnitude of progress and is not swapped between left and
        // right when mirrored.
        leftFingers = Mathf.Lerp(a.leftFingers, b.leftFingers, Mathf.Abs(_progress));
        rightFingers = Mathf.Lerp(a.rightFingers, b.rightFingers, Mathf.Abs(_progress));
    }

    
    /// <summary>
    /// Hands (5, 6) and elbows (9, 10) use the arms weight in BlendOverrides.
    /// </summary>
    List<int> _arms = new List<int>()
    {
        5, 6, 9, 10
    };

    public void BlendOverrides(Transform root, Transform[] overrides, float progress, float armProgress)
    {
        for (int i = 0; i < positions.Length; i++)
        {
            if (overrides[i] != null)
            {
                // An override parented elsewhere, such as a shoulder under the chest, is moved
                // under root for the read, so its localPosition is in root space; its parent is
                // then restored.
                var parent = overrides[i].parent != root ? overrides[i].parent : null;

                if (parent != null) overrides[i].parent = root;
                var ratio = _arms.Contains(i) ? armProgress : progress;
                
                positions[i] =  Vector3.Lerp(positions[i], overrides[i].localPosition, ratio);
                rotations[i] = Quaternion.Slerp(rotations[i], overrides[i].localRotation, ratio);

                if (parent != null) overrides[i].parent = parent;

            }
        }
        // A positive arms weight also relaxes both finger curls toward 0.
        if (armProgress>0f)
        {
            leftFingers = Mathf.Lerp(leftFingers, 0f, armProgress);
            rightFingers = Mathf.Lerp(rightFingers, 0f, armProgress);
        }
    }

    /// <summary>
    /// Copies the mirrored local pose of an editing handle onto its paired sibling, using the slot
    /// pairing from Blend; handle children must be ordered like the slots.
    /// </summary>
    public void MirrorChangesOnSibling(Transform t)
    {
        var siblingIndex = t.GetSiblingIndex();
        if (siblingIndex == 0 || siblingIndex == 13) return;
            
        var tMirror = (siblingIndex % 2 == 1 ? siblingIndex + 1 : siblingIndex - 1);

        var changed = t.parent.GetChild(tMirror);
        changed.localPosition = Vector3.Scale(t.localPosition,mirror);
        changed.localRotation = new Quaternion(t.localRotation.x * -1f,t.localRotation.y,t.localRotation.z, t.localRotation.w * -1f);
    }

    /// <summary>
    /// Writes slot i to child i of root, so root needs at least 14 children in slot order.
    /// </summary>
    public void Apply(Transform root, Transform characterLeftHand = null, Transform characterRightHand = null)
    {
        for (int i = 0; i < length; i++)
        {
            root.GetChild(i).localPosition = positions[i];
            root.GetChild(i).localRotation = rotations[i];
        }

        if (characterLeftHand)
        {
            UpdateHand(characterLeftHand, leftFingers);
        }
        if (characterRightHand)
        {
            UpdateHand(characterRightHand, rightFingers);
        }
    }
    public void Apply(FullBodyBipedIK fbbik, Transform characterLeftHand = null, Transform characterRightHand = null)
    {


        var chains = fbbik.solver.chain;

        // Chain 0 is skipped; chain i takes slot i-1+9, so chain 1 takes slot 9 and chain 4 takes
        // slot 12.
        for (int i = 1; i < chains.Length; i++)
        {
            if (chains[i].bendConstraint.bendGoal == null)
            {
                // A missing bend goal is created under the solver's transform, so its local
                // position is in the same space as the pose.
                var bb = new GameObject("_BendGoal").transform;
                bb.SetParent(fbbik.transform);
                bb.localRotation = Quaternion.identity;
                chains[i].bendConstraint.bendGoal = bb;
            }

            chains[i].bendConstraint.bendGoal.localPosition = positions[i - 1 + 9];
        }
        
        var effectors = fbbik.solver.effectors;
        for (int i = 0; i < effectors.Length; i++)
        {
            // Slots are local to the solver's transform and are converted to world space here.
            effectors[i].position = fbbik.transform.TransformPoint(positions[i]);
            effectors[i].rotation =  fbbik.transform.rotation * rotations[i];
        }


        if (characterLeftHand)
        {
            UpdateHand(characterLeftHand, leftFingers);
        }
        if (characterRightHand)
        {
            UpdateHand(characterRightHand, rightFingers);
        }
    }

    /// <summary>
    /// Each of the first four children of the hand and its first child get the angle as local x
    /// euler; y and z are kept.
    /// </summary>
    public void UpdateHand(Transform hand, float fingerAngle1)
    {
        for (int i = 0; i < 4; i++)
            {
                var finger0 = hand.GetChild(i);
                var rot = finger0.localRotation.eulerAngles;

                rot.x = fingerAngle1;

                finger0.localRotation = Quaternion.Euler(rot);

                var finger1 = finger0.GetChild(0);
                
                rot = finger1.localRotation.eulerAngles;

                rot.x = fingerAngle1;

                finger1.localRotation = Quaternion.Euler(rot);
            } 
    }


}
