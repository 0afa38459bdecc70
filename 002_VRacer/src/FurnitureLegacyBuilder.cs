/*
 * Component holding a reference to a furniture library asset.
 */
using UnityEngine;

public class FurnitureLegacyBuilder : MonoBehaviour {
	public FurnitureLegacyLibrary library;
}
