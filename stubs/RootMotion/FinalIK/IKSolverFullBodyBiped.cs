// Stand-in for RootMotion.FinalIK.IKSolverFullBodyBiped (Final IK by RootMotion), written for this
// project: plain. Nine effectors (body, left and right shoulder, left and right thigh, left and right
// hand, left and right foot) and five chains (body, left arm, right arm, left leg, right leg), in the
// order of FullBodyBipedEffector and of the body plus FullBodyBipedChain; the hand effectors are bound
// to the hand bones of the references.
using System;

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolverFullBodyBiped : IKSolver
    {
        public IKEffector[] effectors;
        public FBIKChain[] chain;

        public IKSolverFullBodyBiped()
        {
            effectors = new IKEffector[9];
            for (int i = 0; i < effectors.Length; i++) effectors[i] = new IKEffector();
            chain = new FBIKChain[5];
            for (int i = 0; i < chain.Length; i++) chain[i] = new FBIKChain();
        }

        public IKEffector leftHandEffector { get { return effectors[5]; } }

        public IKEffector rightHandEffector { get { return effectors[6]; } }

        /// <summary>Binds the effectors to the bones of the biped.</summary>
        internal void SetToReferences(BipedReferences references)
        {
            if (references == null) return;
            effectors[5].bone = references.leftHand;
            effectors[6].bone = references.rightHand;
        }
    }
}
