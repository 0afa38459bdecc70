// Stand-in for RootMotion.FinalIK.IKSolverHeuristic (Final IK by RootMotion), written for this
// project: plain, a chain of bones reaching for a target.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverHeuristic : IKSolver
    {
        public Transform target;
        public int maxIterations = 4;
        public Bone[] bones = new Bone[0];

        /// <summary>Makes the chain from the transforms, in order; false (chain unchanged) when one is null.</summary>
        public bool SetChain(Transform[] hierarchy, Transform root)
        {
            if (hierarchy == null) return false;
            foreach (Transform t in hierarchy)
            {
                if (t == null) return false;
            }
            bones = new Bone[hierarchy.Length];
            for (int i = 0; i < hierarchy.Length; i++) bones[i] = new Bone(hierarchy[i]);
            return true;
        }

        public override Point[] GetPoints()
        {
            return bones;
        }
    }
}
