/*
 * Shows a track's name and a difficulty/comfort line, and each frame places itself on a planet at
 * the stored latitude and longitude.
 */
using TMPro;
using UnityEngine;

namespace VRacer.UI.View
{
    public class UITrackDescription : MonoBehaviour
    {
        public TextMeshProUGUI trackName;
        public TextMeshProUGUI difficulty;

        public Transform planetPivot;
        public float longitude;
        public float latitude;

        private string _defaultText;

        public void Init(string name, string diff, string comf, float latitude, float longitude)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            gameObject.SetActive(false);
            trackName.text = name;
            // The template is captured only on the first Init, so later calls fill the original
            // placeholders rather than already replaced text.
            if (_defaultText == null)
                _defaultText = difficulty.text; //Save default text

            difficulty.text = _defaultText.Replace("$difficulty$", diff).Replace("$comfort$", comf);
            gameObject.SetActive(true);
        }

        private void Update()
        {
            if (planetPivot)
            {
                transform.localPosition = Vector3.zero;
                // With latitude 90 the tilt is zero, so local up stays on the pivot's up axis.
                transform.localEulerAngles = new Vector3(90 - latitude, -longitude, 0);
                // Moves out along the rotated up axis by half the pivot's world x scale.
                transform.Translate(0, 0.5f * planetPivot.lossyScale.x, 0, Space.Self);
            }
        }

        public void Dispose()
        {
            gameObject.SetActive(false);
        }
    }
}
