/*
 * Runs the assigned IK component's solver manually once every frame.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class IKRunner : JMonoBehaviour
{
    public IK _ik;

    private void Update()
    {
        _ik.UpdateSolverExternal();
    }
}
