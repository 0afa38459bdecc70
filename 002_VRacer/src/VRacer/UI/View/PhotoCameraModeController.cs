/*
 * Unity component for one photo camera mode: it holds that mode's help text field, help key, menu
 * tip and help panel, and shows its own game object on Activate.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace VRacer.UI.View
{
    public class PhotoCameraModeController : JMonoBehaviour
    {
        /// <summary>
        /// Static, so every instance of this controller shares one list.
        /// </summary>
        private static readonly List<string> _usedHelpKeys = new List<string>();
        
        [SerializeField]
        private TextMeshProUGUI _help;
        [SerializeField]
        private string _helpKey;
        [SerializeField]
        private string _menuHelpTip;

        public PhotoCameraController.Mode mode;

        public GameObject helpPanel;

        public void Activate()
        {
            this.gameObject.SetActive(true);
        }
    }
}
