using UnityEngine;



public class PCVersionUICamera : MonoBehaviour
{
    public Vector3 angle = new Vector3(17, 0,0);
	public float fov = 80f;

	/// <summary>
	/// Like PCVersion, this is removed in VR so it only positions the desktop UI camera.
	/// </summary>
	void Awake()
	{
		if (Meltetor.VR.VRInput.isVR)
		{
			this.enabled = false;
			Destroy(this);
		}
	}

	// Start is called before the first frame update
	void Start()
    {
        transform.localRotation = Quaternion.Euler(angle);

		GetComponent<Camera>().fieldOfView = fov;
	}


}
