// Stand-in for RootMotion.FinalIK.IKSolverCCD (Final IK by RootMotion), written for this project: plain.
using System;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverCCD : IKSolverHeuristic
    {
    }
}
