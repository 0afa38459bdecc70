// Stand-in for RootMotion.FinalIK.VRIK (Final IK by RootMotion), written for this project: plain.
namespace RootMotion.FinalIK
{
    public class VRIK : IK
    {
        public IKSolverVR solver = new IKSolverVR();

        public override IKSolver GetIKSolver() { return solver; }
    }
}
