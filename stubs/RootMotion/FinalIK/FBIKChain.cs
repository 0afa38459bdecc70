// Stand-in for RootMotion.FinalIK.FBIKChain and IKConstraintBend (Final IK by RootMotion), written for
// this project: plain, a limb of the full-body solver and its bend goal.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class FBIKChain
    {
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    [Serializable]
    public class IKConstraintBend
    {
        public Transform bendGoal;
    }
}
