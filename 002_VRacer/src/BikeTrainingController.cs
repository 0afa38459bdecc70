/*
 * On each physics step the bike eases toward a roll of angle times side, by the dampening fraction
 * per step, and the character's side position follows side. Once a LeaningRangeGrid is found, side
 * follows its head leaning.
 */
using UnityEngine;

public class BikeTrainingController : MonoBehaviour
{
	[Range( -1, 1 )]
	public float side;

	public float angle;
	public float dampening = 0.1f;

	public Transform bike;
	public IKPoseCharacter character;

	LeaningRangeGrid _grid;

    void FixedUpdate()
    {
		// The search repeats every step until a grid exists in the scene.
		if ( _grid == null ) {
			_grid = FindObjectOfType<LeaningRangeGrid>();
		}

		if ( _grid != null ) side = _grid.HeadLeaning;

		var q = bike.localRotation;
		bike.localRotation = Quaternion.Slerp( q, Quaternion.Euler( 0, 0, angle * side ), dampening );
		character.sidePosition = side;
    }
}
