/*
 * Builds the multiplayer lobby view: a list of player rows, a points table, and 3D menu bikes
 * arranged in a circle around root3D. RefreshList rebuilds the rows whenever the Photon player
 * list changes, and once a second after enabling. Update places each player's bike once, as soon
 * as both the local player's and that player's lobbyPos properties are set. It records placed
 * players in _inPosition so they are not moved again.
 */
using Meltetor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VRacer.Leaderboard;

namespace VRacer.UI.View
{
    public class UIPlayerListController : JMonoBehaviour
    {

        public UIPlayerController template;
        public Transform container;


        public Transform root3D;

        public UIPlayerDesk[] desks;

        public float bikeSpacing = 0.2f;

        /// <summary>
        /// Players whose bike has already been placed; Update skips them.
        /// </summary>
        List<PlayerObserver> _inPosition = new List<PlayerObserver>();

        void OnDisable()
        {
            Globals.photon.OnPlayerListChanged -= RefreshList;
        }

        void OnEnable()
        {
            Globals.photon.OnPlayerListChanged += RefreshList;
            StartCoroutine(Wait(RefreshList));
        }

        void Update()
        {
            // Waits until the local player has a non-negative lobbyPos, because every seat is
            // measured relative to it.
            if (PhotonLauncher.GetCustomMeProp("lobbyPos") == null) return;
            int lobbyPos = int.Parse(PhotonLauncher.GetCustomMeProp("lobbyPos"));
            if (lobbyPos < 0) return;

            foreach (PlayerObserver player in Globals.photon.Players)
            {
                if (!_inPosition.Contains(player))
                {
                    string playerLobbyPos = PhotonLauncher.GetCustomPlayerProp(player.playerId, "lobbyPos");
                    if (string.IsNullOrEmpty(playerLobbyPos)) continue;
                    int playerCurrentPosition = int.Parse(playerLobbyPos);
                    if (playerCurrentPosition < 0) continue;
                    if (player.BikeForMenuHolder == null) continue;

                    // Seat relative to the local player, wrapped into 0 to MAXPLAYERCOUNT - 1.
                    // With own lobbyPos 3 and theirs 1, -2 becomes MAXPLAYERCOUNT - 2.
                    int deskPosition = playerCurrentPosition - lobbyPos;
                    if (deskPosition < 0) deskPosition += Meltetor.PhotonRoomManager.MAXPLAYERCOUNT;
                    float rotation = deskPosition * 360 / Meltetor.PhotonRoomManager.MAXPLAYERCOUNT;
                    _inPosition.Add(player);

                    // The bike is placed bikeSpacing behind root3D, then swung around root3D's
                    // vertical axis by its seat angle.
                    player.BikeForMenuHolder.transform.SetParent(root3D);
                    player.BikeForMenuHolder.transform.localPosition = -bikeSpacing * Vector3.forward;
                    player.BikeForMenuHolder.transform.localRotation = Quaternion.identity;
                    player.BikeForMenuHolder.transform.Rotate(0, 0, 0);
                    player.BikeForMenuHolder.transform.RotateAround(root3D.position, Vector3.up, rotation);
                    player.BikeForMenuHolder.transform.localScale = Vector3.one;

                    player.CreateBikeForMenu();

                    Debug.Log(deskPosition + " " + player.data.name);

                    // Seat 0 is the local player and gets no desk; seat n uses desks[n - 1].
                    if (deskPosition > 0)
                    {
                        desks[deskPosition - 1].Init(player);
                    }

                }
            }

            for (int i = 0; i < _inPosition.Count; i++)
            {
                if (_inPosition[i] == null)
                {
                    _inPosition.RemoveAt(i);
                }
            }

        }

        public UISimpleLeaderboardController leaderboard;
        public GameObject leaderboardPanel;

        /// <summary>
        /// Rebuilds every row from scratch. The points table appears only with at least two
        /// players. Items are ordered by their rank field, highest first, then renumbered 1 to n;
        /// for example, items with ranks 3, 7 and 5 end up as 7, 5, 3 and are renumbered 1, 2, 3.
        /// </summary>
        public void RefreshList()
        {
            Clear();

            List<LeaderBoardItem> items = new List<LeaderBoardItem>();

            foreach (var player in Globals.photon.Players)
            {
                UIPlayerController obj = Instantiate(template, container);
                obj.Init(player);

                int points = JMonoSingleton<MultiGameStateController>.Instance.GetScoreForUser(player.AuthId);

                items.Add(new LeaderBoardItem(player.playerName, player.playerName, points, points, player.xpRank, player.country));
            }

            leaderboardPanel.SetActive(items.Count > 1);

            if (items.Count > 1)
            {
                items.Sort((x, y) => y.rank.CompareTo(x.rank));

                for (int i = 0; i < items.Count; i++)
                {
                    items[i].rank = i + 1;
                }

                leaderboard.Display(items);
            }

        }

        /// <summary>
        /// Each child is detached before Destroy because Destroy only takes effect at the end of
        /// the frame. Without SetParent(null), childCount would never drop and the loop would not
        /// end.
        /// </summary>
        private void Clear()
        {
            while (container.childCount > 0)
            {
                Transform child = container.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Delays the callback by one second of scaled game time.
        /// </summary>
        System.Collections.IEnumerator Wait(Action callback)
        {
            yield return new WaitForSeconds(1f);
            callback();
        }
    }
}
