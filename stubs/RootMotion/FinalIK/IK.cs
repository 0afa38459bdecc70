// Stand-in for RootMotion.FinalIK.IK (Final IK by RootMotion), written for this project: plain, the
// base of the IK components. The solvers hold their settings and targets; they move no bones.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class IK : MonoBehaviour
    {
        public abstract IKSolver GetIKSolver();

        /// <summary>Solves now, for code that orders the IK update itself (nothing to solve here).</summary>
        public void UpdateSolverExternal()
        {
        }
    }
}
