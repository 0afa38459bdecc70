/*
 * Tags a child object with its role for CompositeRoot; Clear destroys the MeshFilter's shared mesh
 * only for the four stretch roles.
 */
using UnityEngine;

public class CompositePart : MonoBehaviour
{
	public enum PartType
	{
		Start,
		End,
		Stretch,
		Optional,
		StartStretch,
		EndStretch,
		StretchXZ = 7
	}

	public PartType partType = PartType.Start;

	public void Clear()
	{
		if(partType == PartType.Stretch || partType == PartType.StartStretch || partType == PartType.EndStretch || partType == CompositePart.PartType.StretchXZ)
		{
			Destroy(GetComponent<MeshFilter>().sharedMesh);
		}
	}
}
