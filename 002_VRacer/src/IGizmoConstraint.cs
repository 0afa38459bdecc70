/*
 * Picks a position and maps an input position through a constraint.
 */
using UnityEngine;

public interface IGizmoConstraint {
	Vector3 Pick ();
	Vector3 Apply (Vector3 input);
}
