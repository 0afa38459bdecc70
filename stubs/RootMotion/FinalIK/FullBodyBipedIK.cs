// Stand-in for RootMotion.FinalIK.FullBodyBipedIK (Final IK by RootMotion), written for this project:
// plain; on Awake its effectors are bound to the bones of its references.
namespace RootMotion.FinalIK
{
    public class FullBodyBipedIK : IK
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        public override IKSolver GetIKSolver() { return solver; }

        /// <summary>Sets the bones and binds the effectors to them.</summary>
        public void SetReferences(BipedReferences references, UnityEngine.Transform rootNode)
        {
            this.references = references;
            solver.SetToReferences(references);
        }

        private void Awake()
        {
            solver.SetToReferences(references);
        }
    }
}
