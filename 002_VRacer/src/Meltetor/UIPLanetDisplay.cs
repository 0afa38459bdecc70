/*
 * Each time the object is enabled, it moves 10000 units down in local space during multiplayer
 * games and returns to the local origin otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meltetor.UI;

namespace Meltetor
{
    public class UIPLanetDisplay : JMonoBehaviour
    {
        private void OnEnable()
        {
            if (Globals.GameType == GameType.MultiPlayer)
            {
                transform.localPosition = -10000 * Vector3.up;
            }
            else
            {
                this.transform.localPosition = Vector3.zero;
            }
        }
    }
}
