/*
 * Copies the handedness guess into isRightHanded whenever CheckRightHanded is called.
 */
using Meltetor.VR;
using UnityEngine;

public class UICheckRightHanded : MonoBehaviour
{
    public bool isRightHanded;

    public void CheckRightHanded()
    {
        isRightHanded = VRHandedInputSelector.Instance.IsUserProbablyRightHanded;
    }
}
