/*
 * Binds the IK pose markers under an IKPoseRoot to the FullBodyBipedIK on this object, at start or
 * from the context menu, and then steps that solver manually every frame, in edit mode as well.
 */
using UnityEngine;

using RootMotion.FinalIK;

[ExecuteInEditMode]
public class IKController : MonoBehaviour
{
    public IKPoseRoot pose;

    IKPose _pose;
    FullBodyBipedIK _ik;

    void Start() {
        _ik = GetComponent<FullBodyBipedIK>();
        if (pose == null) {
            pose = FindObjectOfType<IKPoseRoot>(); // Assing fallback pose if not assigned
        }
        if(pose) {
            _pose = new IKPose(pose);
            _pose.ApplyPose(_ik);
        }
    }

    [ContextMenu("ApplyPose")]
    void ApplyPose() {
        _pose = new IKPose(pose);
        _pose.ApplyPose(_ik);
    }

    void Update() {
        _ik.UpdateSolverExternal();
    }
}
