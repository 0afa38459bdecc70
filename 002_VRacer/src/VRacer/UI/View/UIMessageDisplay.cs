/*
 * Shows lobby messages one at a time on the current UIMessageAnchor, using a single copy of the
 * template. The component's enabled flag serves as a busy marker: DisplayMessage only starts the
 * coroutine when it is off, and the coroutine turns it off again once the LobbyManager queue is
 * empty. Each message waits until an anchor exists, is parented under it with a reset local
 * transform, and is shown for displayTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Meltetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UIMessageDisplay : MonoBehaviour
    {
        public float displayTime = 3f;
        public Transform template;
        Transform _ui;
        // Start is called before the first frame update
        void Start()
        {
            _ui = Instantiate(template);
            _ui.gameObject.SetActive(false);
            JMonoSingleton<LobbyManager>.Instance.OnMessageReceived += DisplayMessage;
            // Disabling does not stop a running coroutine in Unity; here it only marks the display
            // as idle.
            enabled = false;
        }
        void DisplayMessage()
        {
            if (!enabled)
            {
                enabled = true;
                StartCoroutine(DoDisplay());
            }
        }
        IEnumerator DoDisplay()
        {
            while (JMonoSingleton<LobbyManager>.Instance.Queue.Count > 0)
            {
                var msg = JMonoSingleton<LobbyManager>.Instance.Queue.Dequeue();
                while (UIMessageAnchor.Find(true) == null)
                {
                    yield return Globals.waitForEndOfFrame;
                }
                // The copy lives under an anchor, so destroying the anchor also destroys it.
                // Unity's null check then detects this and a new copy is made.
                if (_ui == null)
                {
                    _ui = Instantiate(template);
                }
                var ui = _ui;
                ui.gameObject.SetActive(true);
                var anchor = UIMessageAnchor.Find();
                ui.SetParent(anchor.transform);
                ui.localPosition = Vector3.zero;
                ui.localRotation = Quaternion.identity;
                ui.localScale = Vector3.one;
                ui.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = msg.content;
                yield return new WaitForSeconds(displayTime);
                if (ui != null)
                {
                    ui.gameObject.SetActive(false);
                }
            }
            enabled = false;
        }
    }
}
