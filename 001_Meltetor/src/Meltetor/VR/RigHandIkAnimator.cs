/*
 * Builds a CCDIK chain for one finger at a time. SetupIK clears any earlier solver and adds
 * FingerRotationLimit components from HandData to the finger's bones. It then sets up the solver
 * with the chain, 10 iterations, falling weights and the target. ProcessIK steps the solver on
 * demand, and ClearIK removes every CCDIK and limit component under this transform.
 */
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;

namespace Meltetor.VR
{
	public class RigHandIkAnimator : RigAnimator
	{
		public HandData handData;
		[HideInInspector]public bool useFingerIk = false;
		[HideInInspector]public bool setupIk = false;
		List<Transform> _ikBones = new List<Transform>();
		CCDIK _ik;
		public List<Transform> IkBones
		{
			get
			{
				// Built on first use: five fingers, the first with 3 bones and the rest with 4, so
				// 19 entries. The list index is the index into handData.ikLimits.
				if (_ikBones.Count == 0)
				{
					for (int fingerNumber = 0; fingerNumber < 5; fingerNumber++)
					{
						var bone = handData.FindFingerRoot(root, fingerNumber);
						for (int fingerBone = 0; fingerBone < (fingerNumber == 0 ? 3 : 4); fingerBone++)
						{
							_ikBones.Add(bone);
							bone = bone.GetChild(0);
						}
					}
				}
				return _ikBones;
			}
		}

		public void ResetFingerTarget(Transform target, Transform fingerRoot)
		{
			var point = fingerRoot;
			// Follows first children down to the leaf and puts the target on the leaf's pose.
			while (point.childCount>0)
			{
				point = point.GetChild(0);
			}
			target.position = point.position;
			target.rotation = point.rotation;
		}

		public void SetupIK(Transform target, Transform fingerRoot)
		{

			if (_ik != null)
			{
				ClearIK();
			}
			List<Transform> fingerBones = new List<Transform>() { fingerRoot };
			var fingerBone = fingerRoot;
			while (fingerBone.childCount>0)
			{
				if (IkBones.Contains(fingerBone))
				{
					var index = IkBones.IndexOf(fingerBone);
					var ikPoint = handData.ikLimits[index];
					var limits = fingerBone.gameObject.AddComponent<FingerRotationLimit>();
					limits.defaultLocalRotation = ikPoint.localRotation;
					// The axes are remapped: the limit's x uses the data's z range, y uses x, and
					// z uses y.
					limits.x = new Vector2(ikPoint.min.z,ikPoint.max.z);
					limits.y = new Vector2(ikPoint.min.x, ikPoint.max.x);
					limits.z = new Vector2(ikPoint.min.y, ikPoint.max.y);
				}
				fingerBone = fingerBone.GetChild(0);
				// The leaf is added to the chain but gets no limit, since the loop stops at it.
				fingerBones.Add(fingerBone);
			}
			_ik = fingerRoot.gameObject.AddComponent<CCDIK>();
			IKSolverHeuristic solver = (_ik.GetIKSolver() as IKSolverHeuristic);
			solver.SetChain(fingerBones.ToArray(),fingerRoot);
			solver.maxIterations = 10;
			IKSolver.Point[] points = solver.GetPoints();
			float w = 1;
			// Weights fall linearly; with 4 points they are 1, 0.75, 0.5 and 0.25.
			for (int i = 0; i < points.Length; i++)
			{
				points[i].weight = w;
				w -= 1.0f / points.Length;
			}
			solver.target = target;
		}

		public void ProcessIK()
		{
			if (_ik)
			{
				_ik.UpdateSolverExternal();
			}
		}

		public void ClearIK()
		{
			_ik = null;
			foreach(var x in transform.GetComponentsInChildren<CCDIK>())
			{
				DestroyImmediate(x);
			}
			foreach (var x in transform.GetComponentsInChildren<FingerRotationLimit>())
			{
				DestroyImmediate(x);
			}
		}
	}
}
