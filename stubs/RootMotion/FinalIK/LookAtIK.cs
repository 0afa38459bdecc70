// Stand-in for RootMotion.FinalIK.LookAtIK (Final IK by RootMotion), written for this project: plain.
namespace RootMotion.FinalIK
{
    public class LookAtIK : IK
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        public override IKSolver GetIKSolver() { return solver; }
    }
}
