/*
 * Help page panel. On enable it clears the library selection, switches DecalManager to the decal
 * tool and shows one hand image: the left image when the tablet's gun hand is the right hand, and
 * the right image otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace Livery
{
    public class DecalEditorHelpController : LiveryEditorPanel
    {
        public TabletHandSnap tablet;
        public GameObject left, right;

        protected override void OnEnable()
        {
            JMonoSingleton<DecalEditorController>.Instance.decalLibrary.Select(null);
            JMonoSingleton<DecalManager>.Instance.CurrentTool = Tool.Decal;

            if (tablet.GunHand == XRNode.RightHand)
            {
                left.SetActive(true);
                right.SetActive(false);
            }
            else
            {
                left.SetActive(false);
                right.SetActive(true);
            }
        }
    }
}
