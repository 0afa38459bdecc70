/*
 * Deactivates its GameObject in Awake whatever the debug-mode setting is, because the last
 * SetActive(false) runs unconditionally.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Meltetor.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR;
using Meltetor.VR;

namespace Meltetor
{
    public class DebugUI : JMonoBehaviour
    {
        private void Awake()
        {
            if(!Globals.Settings.debugMode)
            {
                gameObject.SetActive(false);    
            }

            gameObject.SetActive(false);
        }
    }
}
