using RootMotion.FinalIK;
using UnityEngine;

public class IKPoseRoot : MonoBehaviour {
    /// <summary>
    /// Read into the right hand as fingerAngle2 and left as fingerAngle1 by IKPose.Update.
    /// </summary>
    public float fingerAngle1; // Finger angle for left hand
    public float fingerAngle2; // Finger angle for right hand
    public bool mirror = false;

    FullBodyBipedIK _ik;
    IKPose _pose; // Reference for editing

    public IKPose PoseForEditing {
        get {
            return _pose;
        }
    }

    /// <summary>
    /// Binds this root to the first FullBodyBipedIK in the scene so the pose can be previewed.
    /// </summary>
    public void LinkForEditing() {
        _ik = FindObjectOfType<FullBodyBipedIK>();
        _pose = new IKPose(this);
        _pose.ApplyPose(_ik);
    }

    public void RefreshForEditing() {
        // Does nothing until LinkForEditing has found a solver.
        if(_ik) {
            _pose.Update();
            _ik.UpdateSolverExternal();
        }
    }
}
