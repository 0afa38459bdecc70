using UnityEngine;
using Meltetor.VR;

public class UnitTestGrabber : MonoBehaviour
{
	public Transform toGrab;
	public VRTrigger leftGrip;
	public VRTrigger rightGrip;

	// Start is called before the first frame update
	void Start()
	{
		// Only the primary hand trigger is subscribed and updated; rightGrip is fetched but
		// unused.
		leftGrip = VRInput.GetTrigger(VRInput.Button.PrimaryHandTrigger);
        rightGrip = VRInput.GetTrigger(VRInput.Button.SecondaryHandTrigger);
		if (leftGrip != null)
		{
			leftGrip.OnPress += LeftGrip_OnPress;
			leftGrip.OnRelease += LeftGrip_OnRelease;
		}
	}

	private void LeftGrip_OnPress()
	{
		// Parents the target to this object while the grip is held.
		toGrab.transform.parent = transform;
	}

	private void LeftGrip_OnRelease()
	{
		toGrab.transform.parent = null;
	}

	// Update is called once per frame
	void Update()
	{
		if (leftGrip != null) leftGrip.Update();
	}
}
