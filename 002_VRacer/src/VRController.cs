/*
 * Places a tracked hand controller at its XR node's local pose each frame and shows the controller
 * model for the detected headset family. The first instance to wake gathers every VRController
 * into a static array, chooses the shared mode and hides the models. It picks the mode from the VR
 * model name, VR availability and override files. Each instance then activates its own model for
 * that mode and makes sure the model carries a ControllerWithLabels. Static members expose the
 * gathered controllers, main/other selection by index, show/hide of models and tracking checks.
 */
using System.Collections.Generic;
using System.IO;
using Meltetor.VR;
using UnityEngine;
using UnityEngine.XR;

public class VRController : JMonoBehaviour
{
	public enum Mode
	{
		Oculus,
		Vive,
		WMR,
		XBoxONE,
		Index
	}

	public XRNode node;

	public GameObject oculus;

	public GameObject vive;

	public GameObject wmr;

	public GameObject knuckles;

	public bool autoDetect = true;

	public static bool neverShowControllers = false;

	public Mode testMode;

	private GameObject _model;

	private static bool _showControllers = false;

	/// <summary>
	/// Set only inside the first Awake's setup block and shared by every instance.
	/// </summary>
	public static Mode CurrentMode;

	/// <summary>
	/// Defaults to 1, the second entry of the gathered array.
	/// </summary>
	public static int mainControllerIndex = 1;

	private ControllerWithLabels _labels;

	/// <summary>
	/// Stays null until the first Awake, which is why several static members check it.
	/// </summary>
	private static VRController[] _controllers;

	/// <summary>
	/// The layer HidePermanently assigns; AllControllersActive skips controllers on it.
	/// </summary>
	private static int HIDDEN_CONTROLLER_LAYER = 1;

	public GameObject Model => _model;

	public bool EnableLabels
	{
		get
		{
			if (_labels != null)
			{
				return _labels.EnableLabels;
			}
			return false;
		}
		set
		{
			if (_labels != null)
			{
				_labels.EnableLabels = value;
			}
		}
	}

	public ControllerWithLabels Labels => _labels;

	public bool IsActive
	{
		get
		{
			// Scans all node states; the last entry matching this node decides the result, and no
			// match returns false.
			bool isTracked = false;
			List<XRNodeState> nodeStates = new List<XRNodeState>();
			InputTracking.GetNodeStates(nodeStates);
			foreach (XRNodeState nodeState in nodeStates)
			{
				if (nodeState.nodeType == node)
				{
					isTracked = nodeState.tracked;
				}
			}
			return isTracked;
		}
	}

	public bool IsMain => this == Main;

	private void Awake()
	{
		// Only the first instance to wake runs this block; later instances reuse the static array
		// and mode.
		if (_controllers == null)
		{
			_controllers = Object.FindObjectsOfType<VRController>();
			// With exactly two controllers and a right hand first, they are swapped so the right
			// hand sits at index 1.
			if (_controllers.Length == 2 && _controllers[0].node == XRNode.RightHand)
			{
				VRController rightHandController = _controllers[0];
				_controllers[0] = _controllers[1];
				_controllers[1] = rightHandController;
			}
			// Other controllers may not have woken yet; their null models are skipped by the
			// setter.
			ShowControllers = false;
			JMonoSingleton<VRControllerInput>.Instance.CanChangeController = true;
			string vrModel = VRInput.vrModel;
			// In builds autoDetect is ignored and detection always runs.
			if (autoDetect || !Application.isEditor)
			{
				// WMR is the fallback and later checks overwrite earlier ones. A name containing
				// both "vive" and "index" yields Index, and no VR yields XBoxONE whatever the
				// name.
				CurrentMode = Mode.WMR;
				if (vrModel.Contains("oculus"))
				{
					CurrentMode = Mode.Oculus;
				}
				if (vrModel.Contains("vive"))
				{
					CurrentMode = Mode.Vive;
				}
				if (vrModel.Contains("index"))
				{
					CurrentMode = Mode.Index;
				}
				if (!JMonoSingleton<VRMeltetorHelper>.Instance.IsVREnabled)
				{
					CurrentMode = Mode.XBoxONE;
				}
			}
			else
			{
				CurrentMode = testMode;
			}
			// Override files are checked after detection in this order, so the last existing one
			// wins. With both wmr.txt and vive.txt present, the mode is Vive.
			OverrideControllers("knuckles", Mode.Index);
			OverrideControllers("index", Mode.Index);
			OverrideControllers("wmr", Mode.WMR);
			OverrideControllers("oculus", Mode.Oculus);
			OverrideControllers("vive", Mode.Vive);
			Debug.Log("Controller mode= " + CurrentMode.ToString() + " controller count=" + _controllers.Length);
		}
		// All four model references must be assigned, since ResetAndHide dereferences each one.
		ResetAndHide(oculus);
		ResetAndHide(vive);
		ResetAndHide(wmr);
		ResetAndHide(knuckles);
		// XBoxONE and Oculus both fall to the default branch and use the oculus model.
		switch (CurrentMode)
		{
		case Mode.Vive:
			_model = vive;
			break;
		case Mode.WMR:
			_model = wmr;
			break;
		case Mode.Index:
			_model = knuckles;
			break;
		default:
			_model = oculus;
			break;
		}
		_model.SetActive(value: true);
		// Adds a ControllerWithLabels when missing, so Labels is non-null for the help display
		// code.
		_labels = _model.GetComponent<ControllerWithLabels>();
		if (_labels == null)
		{
			_labels = _model.AddComponent<ControllerWithLabels>();
		}
		// Shares the camera's parent so the local tracked pose set in Update is in the same space
		// as the camera.
		base.transform.SetParent(Globals.Camera.transform.parent);
	}

	private void OverrideControllers(string file, Mode mode)
	{
		// The persistent data folder is checked first, then the resolved data path. Only the
		// file's existence matters; its contents are not read.
		string path = Application.persistentDataPath + "/" + file + ".txt";
		if (!File.Exists(path))
		{
			path = AssetLocator.ResolvePath("$data/" + file + ".txt");
		}
		if (File.Exists(path))
		{
			Debug.Log("Forcing controller mode to: " + mode.ToString());
			CurrentMode = mode;
		}
	}

	private void ResetAndHide(GameObject go)
	{
		go.SetActive(value: false);
		go.transform.localPosition = Vector3.zero;
	}

	private void Update()
	{
		// Copies the node's tracked local pose every frame.
		base.transform.localPosition = InputTracking.GetLocalPosition(node);
		base.transform.localRotation = InputTracking.GetLocalRotation(node);
	}

	public static bool ShowControllers
	{
		get
		{
			// Reports the first controller's model state as the state of all of them.
			if (_controllers != null && _controllers.Length != 0 && _controllers[0].Model != null)
			{
				return _controllers[0].Model.activeInHierarchy;
			}
			return false;
		}
		set
		{
			if (_showControllers != value)
			{
				_showControllers = value;
			}
			if (_controllers != null)
			{
				foreach (VRController controller in _controllers)
				{
					if (controller.Model != null)
					{
						// Models activate only when showing and VR is enabled. With
						// neverShowControllers their mesh renderers are then turned off, so a
						// model can be active but invisible.
						controller.Model.SetActive(value && JMonoSingleton<VRMeltetorHelper>.Instance.IsVREnabled);
						if (!neverShowControllers)
						{
							continue;
						}
						foreach (MeshRenderer meshRenderer in controller.Model.GetComponentsInChildren<MeshRenderer>())
						{
							meshRenderer.enabled = false;
						}
					}
				}
			}
			// Hiding also clears PointingAtMenu when the input singleton exists.
			if (!value && JMonoSingleton<VRControllerInput>.Exists)
			{
				JMonoSingleton<VRControllerInput>.Instance.PointingAtMenu = false;
			}
		}
	}

	public static VRController[] Controllers => _controllers;

	public static bool AllControllersActive
	{
		get
		{
			// Unlike ActiveControllerCount, this does not check for a null array, so it needs the
			// first Awake to have run.
			for (int i = 0; i < _controllers.Length; i++)
			{
				if (!_controllers[i].IsActive && _controllers[i].gameObject.layer != HIDDEN_CONTROLLER_LAYER)
				{
					return false;
				}
			}
			return true;
		}
	}

	public static int ActiveControllerCount
	{
		get
		{
			int count = 0;
			if (_controllers == null)
			{
				return 0;
			}
			for (int i = 0; i < _controllers.Length; i++)
			{
				if (_controllers[i].IsActive)
				{
					count++;
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Moves each controller and all its descendants to the hidden layer, which makes
	/// AllControllersActive ignore it.
	/// </summary>
	public static void HidePermanently()
	{
		foreach (VRController controller in Controllers)
		{
			SetTransparentLayer(controller.transform);
		}
	}

	private static void SetTransparentLayer(Transform t)
	{
		t.gameObject.layer = HIDDEN_CONTROLLER_LAYER;
		for (int i = 0; i < t.childCount; i++)
		{
			SetTransparentLayer(t.GetChild(i));
		}
	}

	public static int MainControllerIndex => mainControllerIndex;

	/// <summary>
	/// Assumes two controllers: main 1 gives other 0, and main 0 gives other 1.
	/// </summary>
	public static int OtherControllerIndex => 1 - mainControllerIndex;

	public static VRController Main => _controllers[MainControllerIndex];

	public static VRController Other => _controllers[OtherControllerIndex];
}
