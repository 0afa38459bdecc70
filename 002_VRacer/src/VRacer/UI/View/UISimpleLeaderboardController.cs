/*
 * Builds a leaderboard list from a list of LeaderBoardItem. Display picks a display mode from the
 * game mode unless it is locked, stores the data and replaces the rows with up to
 * entryDisplayCount new ones. It then optionally resizes the panel and pushes rank and country to
 * the rows when a leaderboard is passed and the node server is connected. Rows read BestTime while
 * they are set up, so the data is stored before any row is made.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VRacer.Leaderboard;
using VRacer.Server;

namespace VRacer.UI.View {
    public class UISimpleLeaderboardController : JMonoBehaviour {
        public int entryDisplayCount = 10;
        public LeaderBoardItemBase.DataType displayMode;
        public bool lockDisplayMode;
        public Transform container;
        public UILeaderboardItem template;
        public GameObject buttonWorld;
        public GameObject buttonFriends;

        public float verticalSizeForZeroEntry = 60;
        public bool resizeVertically;

        protected List<LeaderBoardItem> _displayedScores = new List<LeaderBoardItem>();

        /// <summary>
        /// Time of the first stored entry, or 0 when nothing is stored.
        /// </summary>
        public float BestTime {
            get {
                if (_displayedScores != null && _displayedScores.Count > 0) {
                    return _displayedScores[0].Time;
                }
                return 0;
            }
        }


        public void Clear() {

            while (container.childCount > 0) {
                Transform item = container.GetChild(0);
                // Destroy only takes effect at the end of the frame, so each row is detached first
                // to drop childCount at once; without this the loop would never end.
                item.SetParent(null);
                Destroy(item.gameObject);
            }
        }

        public void RefreshDisplayMode() {
            if (lockDisplayMode) {
                return;
            }
            switch (Globals.GameMode) {
                case GameMode.TimeTrial: displayMode = LeaderBoardItemBase.DataType.Time;  break;
                case GameMode.MineAttack: displayMode = LeaderBoardItemBase.DataType.Score; break;
                case GameMode.FreeForAll: displayMode = LeaderBoardItemBase.DataType.Time; break;
                case GameMode.Combat: displayMode = LeaderBoardItemBase.DataType.Time; break;
                case GameMode.Eliminator: displayMode = LeaderBoardItemBase.DataType.None; break;
                // Modes not listed keep the previous displayMode.
                default: break;
            }
        }

        public void Display(List<LeaderBoardItem> data, ILeaderBoardManager leaderboard = null, bool includesRankAndCountry = false) {
            RefreshDisplayMode();
            _displayedScores = data;
            Clear();
            // With 25 entries and an entryDisplayCount of 10, only 10 rows are made.
            var maxCount = Mathf.Min(data.Count, this.entryDisplayCount);

            for (int i = 0; i < maxCount; i++) {
                var item = Instantiate(this.template, this.container);
                // The mode is written into the caller's items before each row formats itself.
                data[i].displayMode = this.displayMode;
                item.Enable(data[i]);                

                if (includesRankAndCountry) {
                    item.DisplayRankAndCountry(data[i].xpRank, data[i].country);
                }
            }
            if(maxCount > 0 && resizeVertically) {
                // Height is the zero-entry size plus the first row's height for each row, so 60 +
                // 10 * 40 = 460. With no rows, the size is left as it was.
                var size = verticalSizeForZeroEntry + container.GetChild(0).GetComponent<RectTransform>().sizeDelta.y * maxCount;
                GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
                var layout = GetComponentInParent<VerticalLayoutGroup>();
                if (layout) {
                    // Turning the parent layout off and on makes it lay out again with the new
                    // height.
                    layout.enabled = false;
                    layout.enabled = true;
                }
            }

            // Push rank and country of the received entries to the displayed items
            if(leaderboard != null && JServices.Exists<INodeServer>() && JServices.Get<INodeServer>().Connected) {
                
                var list = new List<LeaderBoardPlayerData>();
                foreach(var item in data) {
                    // All received entries are sent, including those beyond the displayed count.
                    list.Add(new LeaderBoardPlayerData(item.id, item.xpRank, item.country));
                }
                OnReceivePlayerData(list);
            }
        }

        private void OnReceivePlayerData(List<LeaderBoardPlayerData> data) {
            var itemsInList = container.GetComponentsInChildren<UILeaderboardItem>();
            foreach(var item in itemsInList) {
                foreach(var player in data) {
                    // Rows are matched to players by id. The first match wins, and rows without a
                    // match are left as they are.
                    if(player.id == item.Id) {
                        item.DisplayRankAndCountry(player.rank, player.country);
                        break;
                    }
                }
            }
        }

        
    }
}
