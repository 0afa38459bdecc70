// Stand-in for RootMotion.FinalIK.CCDIK (Final IK by RootMotion), written for this project: plain.
namespace RootMotion.FinalIK
{
    public class CCDIK : IK
    {
        public IKSolverCCD solver = new IKSolverCCD();

        public override IKSolver GetIKSolver() { return solver; }
    }
}
