/*
 * Puts this Toggle in the nearest parent ToggleGroup, so toggles under one group behave as radio
 * buttons, and keeps each object in showOnSelected active only while the toggle is on; null
 * entries are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor.UI
{
    [RequireComponent(typeof(Toggle))]
    public class RadioToggle : MonoBehaviour
    {
        public GameObject[] showOnSelected;

        void Start()
        {
            Toggle me = GetComponent<Toggle>();
            me.group = GetComponentInParent<ToggleGroup>();
            if (showOnSelected != null && showOnSelected.Length > 0)
            {
                me.onValueChanged.AddListener(ShowSelected);
                // The listener only fires on later changes, so the starting state is applied here
                // once.
                ShowSelected(me.isOn);
            }
        }

        void ShowSelected(bool state)
        {
            foreach (GameObject show in showOnSelected)
            {
                if (show != null)
                {
                    show.SetActive(state);
                }
            }
        }
    }
}
