/*
 * Keypad for entering a six-digit invite code and joining a room with it. Start clones the digit
 * template once per key and then hides the template. Each key passes its value to SetCode, where
 * -1 acts as backspace. Update makes the join button usable only when the code is full. Join hands
 * the code to the room manager, which pushes the "join" UI state on success or shows an error
 * popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meltetor
{
    public class UIJoinInviteController : JMonoBehaviour
    {
        public Button join;

        public GameObject digit;

        public TextMeshProUGUI code;

        private static int CODELENGTH = 6;

        private void Start()
        {
            // Keys are created in this order; -1 is labelled "<" and deletes the last digit.
            int[] numbers = new int[] { 3, 2, 1, 6, 5, 4, 9, 8, 7, -1, 0 };

            for (int i = 0; i < numbers.Length; i++)
            {
                var n = Instantiate(digit, digit.transform.parent);
                // Copied into a local so that each listener captures its own key value rather than
                // the shared loop variable.
                int keyValue = numbers[i];
                n.GetComponentInChildren<TextMeshProUGUI>().text = keyValue >= 0 ? keyValue.ToString() : "<";
                n.GetComponent<Button>().onClick.AddListener(() =>
                {
                    this.SetCode(keyValue);
                });
            }

            digit.SetActive(false);
        }

        private void OnEnable()
        {
            // The code is cleared every time the panel is enabled.
            _code = "";
            Refresh();
        }

        private string _code = "";

        private void Update()
        {
            join.interactable = _code.Length == CODELENGTH;
        }

        public void SetCode(int i)
        {
            // Digits beyond six are ignored, and backspace on an empty code does nothing.
            if (i >= 0)
            {
                if (_code.Length < CODELENGTH)
                {
                    _code += i.ToString();
                }
            }
            else
            {
                if (_code.Length > 0)
                {
                    _code = _code.Substring(0, _code.Length - 1);
                }
            }
            Refresh();
        }

        public void Join()
        {
            JServices.Get<IPhotonRoomManager>().InviteCode = _code;
            JServices.Get<IPhotonRoomManager>().JoinWithInviteCode(() =>
            {
                JMonoSingleton<StateMachines.StateManager>.Instance.GetStateMachine("ui").PushState("join");
            }, (err) =>
            {
                JMonoSingleton<LobbyManager>.Instance.DisplayMultiplayerErrorPopup(err);
            });
        }

        private void Refresh()
        {
            code.text = _code;

            // Pads the display with underscores, so "12" shows as "12____".
            while (code.text.Length < CODELENGTH)
            {
                code.text = code.text + "_";
            }
        }
    }
}
