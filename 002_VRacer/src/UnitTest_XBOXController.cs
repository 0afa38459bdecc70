/*
 * Warms up a shader variant collection on Awake. Every frame it then stores the active VR
 * controller count and the input vector for the selected control mode in public fields.
 */
using UnityEngine;

public class UnitTest_XBOXController : MonoBehaviour
{
	public ShaderVariantCollection collection;

	public ControlMode mode = ControlMode.GamePad;

	private XBOXControllerInput _input;

	public Vector2 v;

	public int controllerCount;

	private void Awake()
	{
		collection.WarmUp();
	}

	private void Start()
	{
		_input = new XBOXControllerInput();
	}

	private void Update()
	{
		controllerCount = VRController.ActiveControllerCount;
		v = _input.GetInput(mode);
	}
}
