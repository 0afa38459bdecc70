/*
 * Makes sure its object has a vertical layout group with 4-unit spacing, and can destroy all of
 * its children.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListContainer : MonoBehaviour
{
	private void Awake()
	{
		if (!GetComponent<VerticalLayoutGroup>())
		{
			VerticalLayoutGroup verticalLayoutGroup = base.gameObject.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroup.childControlHeight = false;
			verticalLayoutGroup.childForceExpandHeight = false;
			verticalLayoutGroup.spacing = 4f;
		}
	}

	public void Clear()
	{
		while (base.transform.childCount > 0)
		{
			Transform child = base.transform.GetChild(0);
			// Destroy only takes effect at the end of the frame. Detaching first lowers childCount
			// so the loop can finish.
			child.SetParent(null);
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}
}
