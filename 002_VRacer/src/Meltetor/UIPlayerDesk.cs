/*
 * Nameplate canvas for a networked player. It is hidden on `Awake`, filled by `Init` from the
 * player's "name" and "rank" custom properties, and then shown. It is hidden again when the player
 * raises `OnWillDestroy`.
 */
using UnityEngine;
using TMPro;

using Meltetor;
using Meltetor.UI;

namespace Meltetor
{
    public class UIPlayerDesk : JMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _name;

        [SerializeField]
        private TextMeshProUGUI _rank;

    	private PlayerObserver _player;

        [SerializeField] private Canvas _canvas;

        void Awake()
        {
            _canvas.enabled = false;
        }

        public void Init(PlayerObserver player)
        {
            _player = player;
            // Each `Init` call adds another handler to the player's event.
            _player.OnWillDestroy += () => {
                _canvas.enabled = false;
            };

            _name.text = PhotonLauncher.GetCustomPlayerProp(_player.playerId, "name");
            _rank.text = PhotonLauncher.GetCustomPlayerProp(_player.playerId, "rank");
            _canvas.enabled = true;
        }

        public void Clear()
        {
        }
    }
}
