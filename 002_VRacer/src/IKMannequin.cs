/*
 * Steps the FullBodyBipedIK on this object manually, once every frame.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class IKMannequin : MonoBehaviour {
    FullBodyBipedIK _ik;

    void Start() {
        _ik = GetComponent<FullBodyBipedIK>();
    }

    void Update() {
        _ik.UpdateSolverExternal();
    }
}
