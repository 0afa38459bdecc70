/*
 * Keeps this object parented to the selector's primary or secondary hand at a fixed local offset.
 * It reparents every LateUpdate so it follows when the primary hand changes, and is disabled
 * outside VR.
 */
using UnityEngine;

namespace Meltetor.VR
{
    public class VRHandPositioner : MonoBehaviour
    {
        public VRHandedInputSelector inputSelector;
        public bool primaryHand = true;

        public Vector3 offset;

        private void Start()
        {
            if (VRInput.isVR == false)
            {
                enabled = false;
            }
        }

        private void LateUpdate()
        {
            transform.SetParent(primaryHand ? inputSelector.PrimaryHand : inputSelector.SecondaryHand);
            transform.localPosition = offset;
        }
    }

}
