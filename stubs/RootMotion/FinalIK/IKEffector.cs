// Stand-in for RootMotion.FinalIK.IKEffector (Final IK by RootMotion), written for this project:
// plain, where a full-body IK end point should go.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKEffector
    {
        public Transform bone;
        public Transform target;
        public float rotationWeight;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }
}
