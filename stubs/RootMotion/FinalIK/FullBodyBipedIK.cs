// Stand-in for RootMotion.FinalIK.FullBodyBipedIK (Final IK by RootMotion), written for this project:
// plain; on Awake its effectors are bound to the bones of its references.
namespace RootMotion.FinalIK
{
    public class FullBodyBipedIK : IK
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        public override IKSolver GetIKSolver() { return solver; }

        private void Awake()
        {
            solver.SetToReferences(references);
        }
    }
}
