/*
 * Shows the XP leaderboard through a sibling UISimpleLeaderboardController. Start caches the
 * profile's XP, subscribes Refresh to XP updates and requests the board. Refresh then sets each
 * row's rank badge from its XP points, replacing any rank pushed during Display.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using VRacer.Leaderboard;
using VRacer.Server;

namespace VRacer.UI.View {    
    public class UIXPLeaderBoardConnector : JMonoBehaviour {

        UISimpleLeaderboardController _controller;
        ILeaderBoardManager _leaderBoardManager;       

        private void Start() {
            _myXP = Globals.Profile.raceHistory.xp;
            _controller = GetComponent<UISimpleLeaderboardController>();
            _leaderBoardManager = JMonoSingleton<LeaderBoardService>.Instance.GetLeaderBoard(GameMode.TimeTrial, GameType.QuickRace);
            _leaderBoardManager.onXPUpdated += Refresh;
            _leaderBoardManager.ReadXPLeaderboard(false, _controller.entryDisplayCount);
        }

        private void OnDestroy() {
            if (_leaderBoardManager != null) {
                _leaderBoardManager.onXPUpdated -= Refresh;
            }
        }

        private void OnEnable() {
            // In arcade mode, the component hides its own object.
            if (JMonoSingleton<ArcadeManager>.Instance.IsArcade) {
                gameObject.SetActive(false);
                return;
            }
            // The first OnEnable runs before Start, while _myXP is still -1, so no request is made
            // before the manager exists. Later enables request the board again once the profile's
            // XP differs from the value cached in Start.
            if (_myXP > 0 && _myXP != Globals.Profile.raceHistory.xp) {               
                //force change
                _leaderBoardManager.ReadXPLeaderboard(false, _controller.entryDisplayCount);
                return;
            }            
        }
        int _myXP = -1;
        void Refresh(List<LeaderBoardItem> list) {            
            _controller.Display(list, _leaderBoardManager);
        
            for(int i=0;i<_controller.container.childCount;i++) {
                _controller.container.GetChild(i).GetComponent<UILeaderboardItem>().ComputePlayerRankFromXP();
            }
        }
    }
}
