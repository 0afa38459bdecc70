/*
 * Caches the FullBodyBipedIK on the same GameObject at Start and updates its solver manually every
 * frame.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class UnitTest_FinalIK : MonoBehaviour
{
	private FullBodyBipedIK _ik;

	private void Start()
	{
		_ik = GetComponent<FullBodyBipedIK>();
	}

	private void Update()
	{
		_ik.UpdateSolverExternal();
	}
}
