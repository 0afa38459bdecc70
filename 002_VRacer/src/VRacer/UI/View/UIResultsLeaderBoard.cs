/*
 * Each time the object is enabled, it clears the attached simple leaderboard controller and shows
 * or hides the canvas. After waiting until the end of the frame, it picks a display mode from the
 * game mode. It then hands the controller the leaderboard service's last read high scores.
 */
using System.Collections;
using UnityEngine;
using Meltetor;
using VRacer.Leaderboard;

namespace VRacer.UI.View
{
    public class UIResultsLeaderBoard : MonoBehaviour
    {
        UISimpleLeaderboardController _controller;

        void Awake()
        {
            _controller = GetComponent<UISimpleLeaderboardController>();
        }

        void OnEnable()
        {
            StartCoroutine(ShowResults());
        }       

        IEnumerator ShowResults()
        {
            _controller.Clear();
            var canvasComponent = this.gameObject.GetComponent<Canvas>();
            // Re-enabled first so the canvas shows again after an earlier Mine Attack career run
            // disabled it.
            canvasComponent.enabled = true;
            //hide result panel for Mine Attack career
            if (Globals.GameMode == GameMode.MineAttack && Globals.GameType == GameType.Career)
                canvasComponent.enabled = false;

            yield return Globals.waitForEndOfFrame;

            // Time for TimeTrial, FreeForAll and Combat, Score for MineAttack, None for
            // Eliminator; any other mode keeps the controller's previous displayMode.
            switch (Globals.GameMode)
            {
                case GameMode.TimeTrial:
                    _controller.displayMode = LeaderBoardItemBase.DataType.Time;
                    break;
                case GameMode.MineAttack:
                    _controller.displayMode = LeaderBoardItemBase.DataType.Score;
                    break;
                case GameMode.FreeForAll:
                    _controller.displayMode = LeaderBoardItemBase.DataType.Time;
                    break;
                case GameMode.Combat:
                    _controller.displayMode = LeaderBoardItemBase.DataType.Time;
                    break;
                case GameMode.Eliminator:
                    _controller.displayMode = LeaderBoardItemBase.DataType.None;
                    break;
                default:
                    break;
            }


            // Uses whatever high scores the service last read; this method starts no new read.
            _controller.Display(LeaderBoardService.Instance.LeaderBoard.LastReadHighScore, LeaderBoardService.Instance.LeaderBoard, false);

        }
    }
}
