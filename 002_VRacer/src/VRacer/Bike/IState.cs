/*
 * Declares untyped state get and set, passing object values, plus a gizmo drawing hook.
 */
using UnityEngine;

namespace VRacer.Bike
{
	public interface IState
	{
		object GetState();
		void SetState(object o);
		void OnDrawGizmos();
	}
}
