/*
 * A free-flying camera that Update drives each frame. Dragging with the left mouse button turns
 * the view, the arrow keys and Page Up/Down move it, Home/End roll it, the scroll wheel changes
 * field of view, and holding O orbits it around a helper target. Mouse and roll input only write
 * targetRotation, built on the heading saved in originalRotation, and the transform eases toward
 * it. OnEnable creates the orbit target and OnDisable destroys it.
 */
using UnityEngine;

public class FPSCamera : MonoBehaviour
{
	public Quaternion originalRotation;
	public Quaternion targetRotation;
	public Vector3 targetPosition;

	//mouse rotate
	public float moveDampening  = 5.0f;
	public float rotateDampening  = 10.0f;
	public float sensitivityX = 0.5f; // Sensitivity when using Mouse.
	public float sensitivityY = 0.5f; // Sensitivity when using Mouse.
	public bool invertedYAxis = false;

	// Maximums and minimums of view range using the mouse.
	private float minimumX = -360.0f;
	private float maximumX = 360.0f;
	public float minimumY = -60.0f; // minimum Up/down .
	public float maximumY = 60.0f;  // maximum Up/down.
	float rotationX = 0f;
	float rotationY = 0f;

	// Walk value
	public float walkSpeed = 5.0f;
	public float walkHeight = 1.65f;

	public float fastSpeedMultiplier = 5.0f;

	#region Orbit Control (right click to center target)
	public float orbitSpeed = 20.0f;

	[Header("Orbit Control (right click to center target)")]
	public Transform orbitTarget;

	bool rotatingHead = false;
	Vector2 pointerPosition;
	Vector2 previousPointerPosition;
	Vector2 pointerDeltaPosition;

	[ContextMenu("Center Target Now")]
	public void CenterTarget(){
		orbitTarget.position = transform.position + transform.forward * 2;
	}

	public void JOnMouseDownHandler(int mouseButton){
		// InitRotation rebases on the current heading and pitch, so the drag continues from where
		// the view points instead of jumping.
		InitRotation();

		rotatingHead = true;
		pointerPosition.x = Input.mousePosition.x;
		pointerPosition.y = Input.mousePosition.y;
		// Matching the previous position makes the first frame's delta zero.
		previousPointerPosition = pointerPosition;
	}
	public void JOnMouseUpHandler(int mouseButton){
		rotatingHead = false;
	}

	#endregion

	private void OnEnable(){
		orbitTarget = new GameObject("replayCam - Orbit Target").transform;
		orbitTarget.parent = transform.parent;
	}

	private void OnDisable(){
		Destroy(orbitTarget.gameObject);
	}

	private void OnDrawGizmos(){
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(orbitTarget.position, 0.5f);
	}

	public float dolly = 0;

	// Update is called once per frame
	public void Update()
	{
		//OrbitControl
		if(Input.GetKey(KeyCode.O)){
			// Returning here skips all other input and the rotation easing for this frame.
			transform.RotateAround(orbitTarget.position, Vector2.up, orbitSpeed * DeltaTime());
			return;
		}
		
		if (Input.GetMouseButtonDown(0)){
			JOnMouseDownHandler(0);
		}
		if (Input.GetMouseButtonUp(0)){
			JOnMouseUpHandler(0);
		}

		pointerPosition.x = Input.mousePosition.x;
		pointerPosition.y = Input.mousePosition.y;
		pointerDeltaPosition = pointerPosition - previousPointerPosition;
		previousPointerPosition = pointerPosition;

		// The 0.1 threshold ignores jitter; any whole-pixel move passes.
		if (rotatingHead && pointerDeltaPosition.sqrMagnitude > 0.1)
		{
			rotationX += pointerDeltaPosition.x * sensitivityX;
			rotationY += pointerDeltaPosition.y * sensitivityY * (invertedYAxis ? -1 : 1);
			rotationX = ClampAngle(rotationX, minimumX, maximumX);
			rotationY = ClampAngle(rotationY, minimumY, maximumY);
			Quaternion YQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
			Quaternion XQuaternion = Quaternion.AngleAxis(rotationY, Vector3.left);
			Quaternion zQuaternion = Quaternion.AngleAxis(dolly, Vector3.forward);
			// Yaw is applied about world-up relative to the saved heading, then pitch, then roll.
			// Example: a 20 px drag to the right with sensitivity 0.5 adds 10 degrees of yaw.
			targetRotation = originalRotation * YQuaternion * XQuaternion * zQuaternion;
		}

		Vector3 moveDirection = Vector3.zero;
		if (Input.GetKey(KeyCode.UpArrow))
		{
			moveDirection.z = +1f;	
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			moveDirection.z = -1f;
		}
		if (Input.GetKey(KeyCode.RightArrow))
		{
			// The right vector below is Cross(forward, up), which points to the camera's left in
			// Unity's axes, so -1 here moves right.
			moveDirection.x = -1f;
		}
		else if (Input.GetKey(KeyCode.LeftArrow))
		{
			moveDirection.x = +1f;
		}
		if (Input.GetKey(KeyCode.PageUp))
		{
			moveDirection.y = +1f;
		}
		else if (Input.GetKey(KeyCode.PageDown))
		{
			moveDirection.y = -1f;
		}
		if (Input.GetKey(KeyCode.RightShift))
		{
			// Scales speed, so with the defaults 5 units per second becomes 25.
			moveDirection *= fastSpeedMultiplier;
		}


		// Roll
		float d = 0;
		if (Input.GetKey(KeyCode.Home))
		{
			d -= 10f  *Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.End))
		{
			// This assigns rather than adds, so holding both keys rolls by End's amount.
			d = 10f  *Time.deltaTime;
		}
		
		if(d != 0){
			dolly += d;
			InitRotation();
			Quaternion zQuaternion = Quaternion.AngleAxis(dolly, Vector3.forward);
			// Only the level heading and roll are kept, so any mouse pitch eases back to the
			// horizon.
			targetRotation = originalRotation * zQuaternion;
		}
		
		if(Input.GetAxis("Mouse ScrollWheel") != 0){
			Camera cam = GetComponent<Camera>();
			// Each scroll step adds ten times the axis value, clamped to 3–120 degrees.
			cam.fieldOfView = Mathf.Clamp(cam.fieldOfView + 10 * Input.GetAxis("Mouse ScrollWheel"), 3, 120);
		}

		Vector3 forward = transform.forward;
		forward.y = 0;
		// Flattening keeps walking horizontal whatever the pitch.
		forward = Vector3.Normalize(forward);
		Vector3 right = Vector3.Cross(forward, Vector3.up);
		transform.position += walkSpeed * DeltaTime() * (moveDirection.x * right + moveDirection.y * Vector3.up + moveDirection.z * forward);
		// At 60 fps the factor is about 0.17, closing roughly a sixth of the remaining angle each
		// frame.
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, DeltaTime() * rotateDampening);
	}

	float DeltaTime(){
		// The 0.01 s floor keeps motion and easing going when deltaTime is zero.
		return Mathf.Max(Time.deltaTime, 0.01f);
	}

	void InitRotation(){
		Vector3 flattenedForward = transform.forward;
		flattenedForward.y = 0;
		flattenedForward.Normalize();
		Quaternion newOriginalRotation = Quaternion.LookRotation(flattenedForward);

		originalRotation = newOriginalRotation;
		// rotationY starts at the signed pitch of the view: above zero when looking up, below
		// zero when looking down, and roll is not counted.
		rotationY = Mathf.Sign(transform.forward.y) * Vector3.Angle(flattenedForward, transform.forward);
		// The heading becomes the new base, so yaw restarts at zero.
		rotationX = 0;
	}

	public static float ClampAngle(float angle, float min, float max)
	{
		// Wraps by at most one turn before clamping; for example, 365 becomes 5.
		if (angle < -360F)
			angle += 360F;
		if (angle > 360F)
			angle -= 360F;
		return Mathf.Clamp(angle, min, max);
	}
}
