/*
 * Keeps an IKPose bound to the scene's FullBodyBipedIK and rebuilds it whenever the chosen root
 * changes. If no root is assigned, the first one under the parent is used. The pose is refreshed
 * every frame.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class IKPoseBuilder : MonoBehaviour {
    FullBodyBipedIK _ik;
    public IKPoseRoot ikPoseRoot;
    IKPose _pose;

    private void Awake() {
        _ik = FindObjectOfType<FullBodyBipedIK>();
    }

    void Update() {
        var pose = ikPoseRoot;
        if(pose == null) {
            pose = transform.parent.GetComponentInChildren<IKPoseRoot>();
        }
        if (_pose == null || _pose.Root != pose && pose != null) {
            _pose = new IKPose(pose);
            _pose.ApplyPose(_ik);
        }

        if(_pose != null) {
            _pose.Update();
        }
    }
}
