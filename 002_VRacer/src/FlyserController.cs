/*
 * Drives the bike from a two-controller rig described by a JSON settings file. Awake looks for the
 * file first in the persistent data folder, then two levels above the data folder, and deactivates
 * the object when neither exists; a file that fails to parse quits the application. Start marks
 * the settings as found, turns off controller recentering and forces camera-ray pointing. It also
 * tilts the view by the configured angle and hands this object to IntegrationAPI as external
 * input. Settings are written back to the persistent path on destroy, and only if Start ran.
 */
using Meltetor.VR;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using UnityEngine.XR;

public class FlyserController : MonoBehaviour, IExternalHardwareInput
{
    [System.Serializable]
    public class FlyserSettings
    {
        public float calibrationX;
        public float calibrationY;
        public float calibrationZ;
        [JsonIgnore]
        public Vector3 CalibrationOffset
        {
            get => new Vector3(calibrationX, calibrationY, calibrationZ);
            set
            {
                calibrationX = value.x;
                calibrationY = value.y;
                calibrationZ = value.z;
            }
        }

        public float range = 0.25f;
        /// <summary>
        /// Passed negated to ForceViewNeckOrientation, so 70 pitches the camera's parent by -70
        /// degrees.
        /// </summary>
        public float viewRotationAngle = 70f;
    }

    public FlyserSettings settings;

    /// <summary>
    /// Saves always go to this path, even when the settings were loaded from the fallback location.
    /// </summary>
    private string PersistentPath => Application.persistentDataPath + "/flyser.json";

    [SerializeField]
    private Vector3 controllerPositionDelta;
    [SerializeField]
    private float steering;

    private bool _settingsFound;

    private void Awake()
    {
        if (!TryInit(PersistentPath) && !TryInit(Application.dataPath+"/../../flyser.json"))
            gameObject.SetActive(false);
    }

    private bool TryInit(string path)
    {
        if (!File.Exists(path))
            return false;

        try
        {
            settings = JsonConvert.DeserializeObject<FlyserSettings>(File.ReadAllText(path));
        }
        catch(System.Exception)
        {
            Debug.Log("FlyserSettings found, but file is corrupted");
            Application.Quit();
            return false;
        }

        Debug.Log("Starting Flyser, config path=" + path);

        return true;
    }

    private void Start()
    {
        // OnDestroy saves the settings only when this flag is set.
        _settingsFound = true;

        JMonoSingleton<VRControllerInput>.Instance.enableRecenter = false;
        VRRayController.ForceCameraRay = true;

        IntegrationAPI.ForceViewNeckOrientation(-settings.viewRotationAngle);
        IntegrationAPI.SetExternalInput(this);
    }

    private void LateUpdate()
    {
    }

    private void OnDestroy()
    {
        if (_settingsFound)
        {
            Debug.Log("Saving Flyser config");
            File.WriteAllText(PersistentPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
    }

    public float PressAccelerateTime => 0;

    public Vector2 GetInput(ControlMode controlMode)
    {
        var acceleration = JMonoSingleton<VRMeltetorHelper>.Instance.GetAccelerationFromControllers(true);

        // Measured in the space of the camera's grandparent, unlike CounterSteerInput, which uses
        // the parent.
        var carryBaR = Globals.Camera.transform.parent.parent;
        controllerPositionDelta = carryBaR.InverseTransformPoint(VRController.Controllers[1].transform.position) - carryBaR.InverseTransformPoint(VRController.Controllers[0].transform.position);

        controllerPositionDelta = controllerPositionDelta.normalized;
        // Uses only the depth component of the normalized controller offset. With range 0.25, a z
        // of 0.125 steers 0.5, and 0.25 or more saturates.
        steering = Mathf.Clamp(controllerPositionDelta.z / settings.range, -1, 1);

        return new Vector2(steering, acceleration);
    }
}
