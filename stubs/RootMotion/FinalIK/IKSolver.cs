// Stand-in for RootMotion.FinalIK.IKSolver (Final IK by RootMotion), written for this project: plain.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public abstract class IKSolver
    {
        [Serializable]
        public class Point
        {
            public Transform transform;
            public float weight = 1f;
        }

        [Serializable]
        public class Bone : Point
        {
            internal Bone(Transform transform)
            {
                this.transform = transform;
            }
        }

        /// <summary>The points (bones) of the solver.</summary>
        public virtual Point[] GetPoints()
        {
            return new Point[0];
        }
    }
}
