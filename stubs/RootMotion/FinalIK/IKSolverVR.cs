// Stand-in for RootMotion.FinalIK.IKSolverVR (Final IK by RootMotion), written for this project:
// plain, the targets of a VR body (head and hands).
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverVR : IKSolver
    {
        [Serializable]
        public class Spine
        {
            public Transform headTarget;
        }

        [Serializable]
        public class Arm
        {
            public Transform target;
        }

        public Spine spine = new Spine();
        public Arm leftArm = new Arm();
        public Arm rightArm = new Arm();
    }
}
