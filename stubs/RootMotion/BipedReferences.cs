// Stand-in for RootMotion.BipedReferences (Final IK by RootMotion), written for this project: plain,
// the hand bones of a biped character.
using System;
using UnityEngine;

namespace RootMotion
{
    [Serializable]
    public class BipedReferences
    {
        public Transform leftHand;
        public Transform rightHand;
    }
}
