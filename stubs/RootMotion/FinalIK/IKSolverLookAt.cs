// Stand-in for RootMotion.FinalIK.IKSolverLookAt (Final IK by RootMotion), written for this project: plain.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;
    }
}
