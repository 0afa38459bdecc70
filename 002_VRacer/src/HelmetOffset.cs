/*
 * Only in the editor, it forces a fixed local position and scale every frame. In builds it
 * disables itself in Awake. OnDisable resets the object to zero position and unit scale.
 */
using UnityEngine;

public class HelmetOffset : MonoBehaviour
{
	public Vector3 position = new Vector3(-0.07f, 0f, 0.05f);

	public Vector3 scale = Vector3.one;

	private void Awake()
	{
		if (!Application.isEditor)
		{
			base.enabled = false;
		}
		else if (base.enabled)
		{
			Update();
		}
	}

	private void Update()
	{
		base.transform.localPosition = position;
		base.transform.localScale = scale;
	}

	private void OnDisable()
	{
		base.transform.localPosition = Vector3.zero;
		base.transform.localScale = Vector3.one;
	}
}
