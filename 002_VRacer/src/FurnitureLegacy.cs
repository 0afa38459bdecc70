/*
 * Component holding a single flag for the right side.
 */
using UnityEngine;

public class FurnitureLegacy : MonoBehaviour {

	public bool rightSide;

}
