/*
 * One leaderboard row. Enable fills its texts and colour from a LeaderBoardItem. The rank badge
 * and flag are filled later, either from XP points or from rank and country data pushed by
 * UISimpleLeaderboardController.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VRacer.Leaderboard;
using VRacer.Server;

namespace VRacer.UI.View {
    
    public class UILeaderboardItem : UIBehaviour {

        public TextMeshProUGUI user;
        public TextMeshProUGUI time;
        public TextMeshProUGUI rank;        
        public RankDisplay playerRank;
        public RawImage country;
        public Color cOdd = Color.grey;
        public Color cUser = Color.red;
        public Color cEven = Color.white;
        public TextMeshProUGUI deltaTime;

        [SerializeField] private LeaderBoardItem _item;

        /// <summary>
        /// Entry id that the controller matches against received player data.
        /// </summary>
        public string Id => _item.id;

        public void Enable(LeaderBoardItem item) {
            _item = item;            
            user.text = item.user;
            time.text = item.Display;
            rank.text = item.rank.ToString()+".";

            // This needs a UISimpleLeaderboardController in a parent when deltaTime is set,
            // because its BestTime is read below; found even when a reply fills a list already
            // hidden.
            var leaderboard = GetComponentInParent<UISimpleLeaderboardController>(true);
     
            // The local user's own entry gets cUser. Other rows alternate by rank, so rank 3 gets
            // cOdd and rank 4 gets cEven.
            Color col = item.id == JServices.Get<INodeServer>().UserId ? cUser : item.rank%2==1?cOdd:cEven;

            GetComponent<Graphic>().color = col;

            if (deltaTime) {
                // A time of 62.4 against a best of 60.0 shows 2.4. The first row shows zero, since
                // BestTime is its own time.
                deltaTime.text = Timer.DisplayDeltaTime(item.Time - leaderboard.BestTime);
            }
        }

        public void ComputePlayerRankFromXP() {
            playerRank.transform.parent.gameObject.SetActive(true);
            int rank;
            float xpToNextlevel;
            int baseXP;
            // Only the rank output is used; xpToNextlevel and baseXP are discarded.
            Ranking.GetRank(_item.Points, out rank, out xpToNextlevel, out baseXP);
            playerRank.ForceValue(rank);
        }

        public void DisplayRankAndCountry(int rank, string countryCode) {
            // A negative rank skips the flag as well.
            if (rank < 0) {
                return;
            }
            // The badge is forced only while its container is hidden, so a rank already shown is
            // kept.
            if(!playerRank.transform.parent.gameObject.activeInHierarchy) {
                playerRank.transform.parent.gameObject.SetActive(true);                
                playerRank.ForceValue(rank);
            }

            
            Texture2D flag = FlagManager.GetFlag(countryCode);
            if(flag){
                country.texture = flag;
                country.transform.parent.gameObject.SetActive(true);
            } else {
                Debug.LogError("No flag for " + countryCode);
            }
            
        }
    }
}
