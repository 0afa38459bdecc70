using UnityEngine;

namespace Meltetor.VR
{
    /// <summary>
    /// Drag-to-look camera for running without a headset; it switches itself off in VR.
    /// </summary>
    public class VRLookAround : MonoBehaviour
    {
        /// The rotation speed in each axis
        public Vector2 rotationSpeed = new Vector2(90, -90);

        /// Current rotation angle in Y axis
        public float angleY;

        /// Current rotation angle in X axis
        public float angleX;

        public int button;

        /// Last mouse position in screen space
        private Vector3 _pos;

        /// Use this for initialization
        private void Start()
        {
            if (VRInput.isVR)
            {
                enabled = false;
            }
            // Seeded here so the first frame's delta is not measured from the origin.
            _pos = Input.mousePosition;
        }

        /// Update is called once per frame
        private void Update()
        {
            if (Input.GetMouseButtonDown(button))
            {
                // Resets on press so the jump since the last frame the button was held is not
                // applied.
                _pos = Input.mousePosition;
            }
            if (Input.GetMouseButton(button))
            {
                // Normalised by screen size: dragging across the full width turns by
                // rotationSpeed.y degrees.
                Vector3 delta = Input.mousePosition - _pos;
                delta.x /= Screen.width;
                delta.y /= Screen.height;
                angleY += rotationSpeed.y * delta.x;
                angleY %= 360;
                angleX += rotationSpeed.x * delta.y;
                // Pitch is clamped to ±80 degrees so the view never flips over the pole.
                angleX = Mathf.Clamp(angleX, -80, 80);
                transform.localRotation = Quaternion.Euler(angleX, angleY, 0);
            }

            _pos = Input.mousePosition;
        }
    }
}
