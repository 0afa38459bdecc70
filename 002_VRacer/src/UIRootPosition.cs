/*
 * While enabled, moves the UI core controller to this object's position and restores its previous
 * position on disable, repositioning the view whenever the VR rig has no parent.
 */
using UnityEngine;
using Meltetor;
using Meltetor.VR;
using VRacer.UI.View;

public class UIRootPosition : JMonoBehaviour
{
    /// <summary>
    /// The first OnEnable does nothing and the first OnDisable only clears this flag, so the move
    /// first takes effect on the second enable.
    /// </summary>
    private bool _ignore = true;

    private Vector3 _previous;

    private void OnEnable()
    {
        if (_ignore) return;
        if (UICoreController.Instance != null)
        {
            _previous = UICoreController.Instance.transform.position;
            UICoreController.Instance.transform.position = transform.position;
            RefreshRig();
        }
    }

    private void OnDisable()
    {
        if (_ignore)
        {
            _ignore = false;
            return;
        }
        if (UICoreController.Instance != null)
        {
            UICoreController.Instance.transform.position = _previous;
            RefreshRig();
        }
    }

    private void RefreshRig()
    {
        if (VRMainCamera.Rig.transform.parent == null)
        {
            Globals.PositionView(true);
        }
    }
}
