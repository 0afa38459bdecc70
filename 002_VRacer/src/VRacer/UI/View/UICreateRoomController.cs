/*
 * Room-creation panel that binds the spectator and private toggles and a reserved-slots slider
 * (0–4) to properties. OnEnable resets all of them to defaults and asks the room manager for a
 * fresh invite code. CreateRoom sends reserved slots (forced to 0 for private rooms) and the
 * private flag. It pushes the "join" UI state on success or shows the multiplayer error popup on
 * failure. Update shows the code only when it can be used and hides the slider for private rooms.
 */
using System.Collections.Generic;
using Meltetor;
using Meltetor.UI;
using Meltetor.StateMachines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VRacer.GameLogic;

namespace VRacer.UI.View
{
    public class UICreateRoomController : MonoBehaviour
    {
        public Toggle spectator;
        public Toggle isPrivate;
        public TextMeshProUGUI code;
        public GameObject codeDisplay;
        public ComboSliderController reservedController;
        public PropertyController<bool> isSpectator = new PropertyController<bool>(false);
        public PropertyController<bool> isPrivateRoom = new PropertyController<bool>(false);
        public PropertyController<int> reserved = new PropertyController<int>(0);
        // Start is called before the first frame update
        void Start()
        {
            reservedController.Bind(reserved, new List<int>() { 0, 1, 2, 3, 4 });
            ToggleBinder.Bind(spectator.gameObject, isSpectator);
            ToggleBinder.Bind(isPrivate.gameObject, isPrivateRoom);
            // Keeps the Photon spectator flag in step with the toggle from now on.
            isSpectator.OnValueChanged += (x) =>
            {
                Globals.photon.Spectator = x;
            };
        }
        private void OnEnable()
        {
            var menu = JMonoSingleton<UICoreController>.Instance.mainPanel;
            menu.SetWarningMessage(null);
            isSpectator.Value = false;
            isPrivateRoom.Value = false;
            reserved.Value = 0;
            // Writes the Photon flag directly as well, so it matches the reset property.
            Globals.photon.Spectator = false;
            code.text = JServices.Get<IPhotonRoomManager>().GenerateInviteCode();
        }
        public void CreateRoom()
        {
            JServices.Get<IPhotonRoomManager>().CreateRoom(
                isPrivate.isOn == true ? 0 : reserved.Value,
                isPrivate.isOn,
                () =>
                {
                    JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").PushState("join");
                },
                (err) =>
                {
                    JMonoSingleton<LobbyManager>.Instance.DisplayMultiplayerErrorPopup(err);
                }
            );
        }
        // Update is called once per frame
        void Update()
        {
            // The invite code is shown for a private room or when at least one slot is reserved.
            codeDisplay.SetActive(isPrivate.isOn || reserved.Value > 0);
            reservedController.gameObject.SetActive(isPrivate.isOn == false);
        }
    }
}
