/*
 * Fills one lobby row for a player: it binds the mute toggle to the player's voice setting and
 * shows the name, XP rank and country flag. The kick button appears only to the master client in a
 * game room, and never on the local player's own row. Clicking it asks LobbyManager to kick that
 * player.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class UIPlayerController : JMonoBehaviour
    {
        public RawImage flag;
        public TextMeshProUGUI playerName, xpRankLabel;
        public Toggle mute;
        public Button kick;

        public void Init(PlayerObserver player)
        {
            Meltetor.UI.ToggleBinder.Bind(mute.gameObject, player.enableVoice);
            playerName.text = player.playerName;
            xpRankLabel.text = player.xpRank.ToString();
            flag.texture = FlagManager.GetFlag(player.country);
            kick.gameObject.SetActive(Globals.photon.IsMaster && Globals.photon.IsInGameRoom && player.PhotonPlayer != Photon.Pun.PhotonNetwork.LocalPlayer);

            kick.onClick.AddListener(() =>
            {
                JMonoSingleton<LobbyManager>.Instance.Kick(player.PhotonPlayer);
            });
        }
    }
}
