/*
 * Runs a controller calibration flow that ends in a per-device JSON file under persistent data.
 * OnEnable creates the folder, subscribes to XR connect and disconnect events, and passes devices
 * that are already connected through the same handler. Start is a coroutine: it holds the panel at
 * the main camera's position for two seconds, caches the hands' parents, then steps through the
 * intro text. The fire input detaches and reattaches the right hand to set its offset.
 * CalibrationComplete then writes that hand's local pose as six floats, which Data reads back by
 * index.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using System;
using Newtonsoft.Json;

namespace Meltetor
{
    public class HandCalibrator : JMonoBehaviour
    {
        /// <summary>
        /// Holds a pose as six floats: indices 0 to 2 are the local position and 3 to 5 are Euler
        /// angles in degrees, in the order CalibrationComplete writes them.
        /// </summary>
        [Serializable]
        public class Data
        {
            public string device;
            public float[] position;

            public Vector3 GetPosition()
            {
                return new Vector3(position[0], position[1], position[2]);
            }

            public Quaternion GetRotation()
            {
                return Quaternion.Euler(position[3], position[4], position[5]);
            }
        }

        public float timer = 4f;
        public List<string> introText;
        public Vector3 positionOffset;
        public Transform leftHand;
        public Transform rightHand;

        private Transform _leftHandParent;
        private Transform _rightHandParent;

        public TextMeshProUGUI tutorial;
        public TextMeshProUGUI tutorialSteps;
        public TextMeshProUGUI info;
        private string _deviceName;

        private string Path { get { return UnityEngine.Application.persistentDataPath + "/controllers"; } }
        /// <summary>
        /// One file per device name under persistentDataPath/controllers; before a right controller
        /// is found the name part is empty.
        /// </summary>
        private string FilePath { get { return Path + "/" + _deviceName + ".json"; } }

        public GameObject buttons;
        private bool _rightHandFound = false;

        private void OnEnable()
        {
            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }

            UnityEngine.XR.InputDevices.deviceConnected += DeviceConnected;
            List<UnityEngine.XR.InputDevice> list = new List<UnityEngine.XR.InputDevice>();
            UnityEngine.XR.InputDevices.deviceDisconnected += DeviceDisconnected;

            // Runs the connect handler for devices that are already present, so a right controller
            // connected before this component was enabled is still found.
            UnityEngine.XR.InputDevices.GetDevices(list);
            foreach (UnityEngine.XR.InputDevice d in list)
            {
                DeviceConnected(d);
            }
        }

        private void OnDisable()
        {
            UnityEngine.XR.InputDevices.deviceDisconnected -= DeviceDisconnected;
            UnityEngine.XR.InputDevices.deviceConnected -= DeviceConnected;
        }

        private void DeviceConnected(UnityEngine.XR.InputDevice device)
        {
            // Matches only devices flagged Right and not Left; the most recent match sets
            // _deviceName.
            if((device.characteristics & UnityEngine.XR.InputDeviceCharacteristics.Left) == 0 && (device.characteristics & UnityEngine.XR.InputDeviceCharacteristics.Right) != 0)
            {
                _rightHandFound = true;
                _deviceName = device.name;
                info.text = _deviceName;
            }
        }

        private void DeviceDisconnected(UnityEngine.XR.InputDevice device)
        {
            if ((device.characteristics & UnityEngine.XR.InputDeviceCharacteristics.Left) == 0 && (device.characteristics & UnityEngine.XR.InputDeviceCharacteristics.Right) != 0)
            {
                _rightHandFound = false;
            }
        }

        IEnumerator Start()
        {
            info.text = "Right hand controller not found";
            buttons.SetActive(false);

            // For two seconds the panel is placed every frame at the camera position plus
            // positionOffset, a world-space offset that does not rotate with the head.
            float t = 2;
            while (t > 0)
            {
                t -= Time.deltaTime;
                transform.position = Camera.main.transform.position + positionOffset;
                yield return new WaitForEndOfFrame();
            }

            // Parents are cached after the wait; ToggleAttached puts rightHand back under this
            // parent.
            _leftHandParent = leftHand.parent;
            _rightHandParent = rightHand.parent;

            yield return new WaitForSeconds(2);

            // Consumes introText as it goes. An empty entry shows the buttons and moves on with no
            // wait; any other entry stays on screen for timer seconds.
            while (introText.Count > 0)
            {
                tutorial.text = introText[0];
                introText.RemoveAt(0);

                if(string.IsNullOrEmpty(tutorial.text))
                {
                    buttons.SetActive(true);
                    continue;
                }

                yield return new WaitForSeconds(timer);

                // Entries whose second character is '.', such as a line starting "1.", are added
                // to the steps list after they are shown.
                if(tutorial.text[1] == '.')
                {
                    tutorialSteps.text += "\n\n" + tutorial.text;
                }
            }
        }

        /// <summary>
        /// Starts true, so the first fire press detaches the right hand.
        /// </summary>
        private bool _attached = true;
        public void CalibrationComplete()
        {
            tutorialSteps.text = "";
            tutorial.text = "Please send the calibration file to calibration@devs.example\n\nThe file can be found here:\n" + FilePath;
            buttons.SetActive(true);

            // The pose is local to whatever parent rightHand has at that moment, which is world
            // space while it is detached.
            Data data = new Data()
            {
                device = _deviceName,
                position = new float[]{rightHand.localPosition.x, rightHand.localPosition.y, rightHand.localPosition.z, rightHand.localRotation.eulerAngles.x, rightHand.localRotation.eulerAngles.y, rightHand.localRotation.eulerAngles.z}
            };

            // Overwrites any earlier file for the same device.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        public void OnFire(InputValue value)
        {
            // Acts only on a press, not a release, and only while a right-hand device is
            // connected.
            if(_rightHandFound && value.isPressed)
            {
                ToggleAttached();
            }
        }

        private void ToggleAttached()
        {
            if(_attached)
            {
                // With no parent, the hand stays fixed in the world while the controller moves
                // away from it.
                rightHand.parent = null;
                _attached = false;
            }
            else
            {
                // Setting parent keeps the world pose, so the new local pose is the offset between
                // the controller and where the hand was left; the left hand then takes the same
                // local offset.
                rightHand.parent = _rightHandParent;
                leftHand.localPosition = rightHand.localPosition;
                leftHand.localRotation = rightHand.localRotation;

                _attached = true;
            }
        }
    }
}
