using System;

namespace RootMotion.FinalIK
{
    // effectors and chains
    [Serializable]
    public enum FullBodyBipedChain { LeftArm, RightArm, LeftLeg, RightLeg }
}
