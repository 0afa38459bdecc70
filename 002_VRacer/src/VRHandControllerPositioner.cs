/*
 * Sets the local pose of both hand-offset transforms to match the controller model, once at
 * startup in VR, then disables itself. PSVR and Quest take the pose from a reference transform.
 * Other server types are treated as PCVR: the coroutine waits until a left or right XR device name
 * is known, then loads StreamingAssets/Controllers/<name>.json. ControllerTypeFound goes false
 * once the device name is known and turns true again only if that file loads. A Vive device name
 * also sets the chestAndSticks setting to 1.
 */
using System;
using System.Collections;
using System.IO;
using Meltetor;
using static Meltetor.HandCalibrator;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.XR;

public class VRHandControllerPositioner : JMonoBehaviour
{
    public Transform leftHandOffset;
    public Transform rightHandOffset;
    public Transform leftHand;
    public Transform rightHand;

    public Vector3 handLocalPosition = new Vector3(0, 0, 0);

    public Transform[] referencePosition;

    Vector3 _localPosition = Vector3.zero;
    Quaternion _localRotation = Quaternion.identity;

    public bool ControllerTypeFound { get; private set; }


    public enum ControllerType
    {
        Quest,
        PCVR,
        PSVR,
    }

    private string _deviceName;
    public ControllerType type;

    private IEnumerator Start()
    {
        // Stays true outside PCVR, and during the PCVR wait, until a device name is found.
        ControllerTypeFound = true;

        if (Meltetor.VR.VRInput.isVR)
        {
            leftHand.localPosition = handLocalPosition;
            leftHand.localRotation = Quaternion.identity;
            rightHand.localPosition = handLocalPosition;
            rightHand.localRotation = Quaternion.identity;

            type = ControllerType.PCVR;

            // Server types not listed keep the PCVR default.
            switch (Globals.ServerType)
            {
                case ServerType.PSVR:
                    {
                        type = ControllerType.PSVR;
                        break;
                    }
                case ServerType.Quest:
                    {
                        type = ControllerType.Quest;
                        break;
                    }
            }

            if (type == ControllerType.PCVR)
            {


                // Covers devices that connect later; the loop below covers those already
                // connected.
                InputDevices.deviceConnected += DeviceConnected;

                var l = new System.Collections.Generic.List<InputDevice>();
                InputDevices.GetDevices(l);
                foreach (var d in l)
                {
                    DeviceConnected(d);
                }

                // Checked once per frame. If no handed device ever appears, the steps below never
                // run and the component stays enabled.
                while (string.IsNullOrEmpty(_deviceName))
                {
                    yield return new WaitForEndOfFrame();
                }

                ControllerTypeFound = false;

                ReadControllerConfig();
            }
            else
            {
                // Indexed by enum value (Quest 0, PSVR 2), so the array needs an entry at each
                // index used.
                _localPosition = referencePosition[(int)type].localPosition;
                _localRotation = referencePosition[(int)type].localRotation;
                ControllerTypeFound = true;

                Apply();
            }

            // Hand bodies are refreshed after the offsets are set, so they pick up the new pose.
            foreach (var hb in GetComponentsInChildren<Meltetor.HandRigidBody>())
            {
                hb.Refresh();
            }

        }
        else
        {
            ControllerTypeFound = true;
        }

        enabled = false;
    }

    void DeviceConnected(InputDevice device)
    {
        // Left and right devices set the same field, so the last handed device reported wins.
        if ((device.characteristics & InputDeviceCharacteristics.Left) != 0)
        {
            _deviceName = device.name;
        }
        else if ((device.characteristics & InputDeviceCharacteristics.Right) != 0)
        {
            _deviceName = device.name;
        }

        // Compared in lower case, so any casing of "vive" in the name matches.
        if (!string.IsNullOrEmpty(_deviceName) && _deviceName.ToLower().Contains("vive"))
        {
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.chestAndSticks.Value = 1;
        }
    }


    void Apply()
    {
        leftHandOffset.localPosition = _localPosition;
        leftHandOffset.localRotation = _localRotation;
        rightHandOffset.localPosition = _localPosition;
        rightHandOffset.localRotation = _localRotation;
    }

    bool ReadControllerConfig()
    {

        // The raw device name becomes the file name.
        var path = Application.streamingAssetsPath + "/Controllers/" + _deviceName + ".json";
        JLog("Reading PCVR controller: " + _deviceName);

        if (File.Exists(path))
        {
            try
            {
                var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(path));
                _localPosition = data.GetPosition();
                _localRotation = data.GetRotation();
                ControllerTypeFound = true;

                Apply();
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }
        else
        {
            JLogError("File not found: " + path);
            return false;
        }     
    }
}
