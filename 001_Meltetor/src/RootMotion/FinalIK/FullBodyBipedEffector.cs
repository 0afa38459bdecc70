using System;

namespace RootMotion.FinalIK
{
    /// <summary>
    /// The Forward Kinematic effectors of the limbs.
    /// </summary>
    [Serializable]
    public enum FullBodyBipedEffector { Body, LeftShoulder, RightShoulder, LeftThigh, RightThigh, LeftHand, RightHand, LeftFoot, RightFoot }
}
