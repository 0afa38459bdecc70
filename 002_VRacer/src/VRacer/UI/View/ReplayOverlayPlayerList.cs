/*
 * Keeps the replay overlay's rows of racers in step with the current opponents, and shows the name
 * and portrait of the bike the replay camera is targeting. Display subscribes to the replay
 * manager's OnTargetChanged, builds the list at once, then refreshes it every refreshRate seconds
 * using refreshDuration as the animation time. Each refresh removes rows whose opponent has left,
 * adds rows for new opponents and lets every row reposition; the first time rows are added, the
 * first row is selected. TargetPlayerIndex reads and sets the selection through the rows' toggles.
 */
using Meltetor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class ReplayOverlayPlayerList : MonoBehaviour
    {
        public float refreshRate = 1f;
        public float refreshDuration = 0.5f;
        public float playerLabelHeight = 30f;
        public float ySpacing = 5f;

        public CineMachineReplayRacer playerTemplate;
        public RawImage portrait;
        public TextMeshProUGUI playerName;

        bool _ready;

        List<CineMachineReplayRacer> _players = new List<CineMachineReplayRacer>();
        public CineMachineReplayManagerBase _replayManager;

        IRaceReplayManager _raceReplayManager;

        /// <summary>
        /// Returns the replay opponents when there are any; otherwise it returns the current race
        /// opponents from OpponentManager.
        /// </summary>
        protected List<Opponent> List
        {
            get
            {
                if (_raceReplayManager.ReplayOpponents.Count > 0)
                {
                    return _raceReplayManager.ReplayOpponents;
                }
                else
                {
                    return JMonoSingleton<OpponentManager>.Instance.RaceOpponents;
                }
            }
        }

        void OnEnable()
        {
            // Fetched before the coroutine starts because List reads it on every refresh.
            _raceReplayManager = JServices.Get<IRaceReplayManager>();
            StartCoroutine(Display());
        }

        IEnumerator Display()
        {
            _replayManager = FindObjectOfType<CineMachineReplayManagerBase>();
            playerTemplate.gameObject.SetActive(false);
            _replayManager.OnTargetChanged += (BikeEngine bike) =>
            {
                // A null target is ignored, and the name and portrait change only when the bike
                // has Data.
                if (bike == null)
                {
                    return;
                }

                if (playerName != null && bike.Data != null)
                {
                    playerName.text = bike.Data.name;
                }
                if (portrait && bike.Data != null)
                {
                    // The image stays hidden while it has no texture, so nothing blank is shown
                    // before the render callback fills it.
                    if (portrait.texture == null)
                    {
                        portrait.enabled = false;
                    }
                    if (bike.Data.portrait == null)
                    {

                        // The portrait is rendered once and cached on bike.Data, so later target
                        // changes to the same bike reuse the cached texture.
                        JMonoSingleton<Livery.DecalScreenshoter>.Instance.RenderPortraitForReplay(bike, (x) =>
                        {
                            bike.Data.portrait = x;
                            portrait.texture = bike.Data.portrait;
                            portrait.enabled = true;
                        });
                    }
                    else
                    {
                        portrait.texture = bike.Data.portrait;
                        portrait.enabled = true;

                    }

                }
            };

            // The first build uses a duration of zero, so rows appear in place without animating.
            RefreshLiveLeaderBoard(0f);

            while (true)
            {
                yield return new WaitForSeconds(refreshRate);
                RefreshLiveLeaderBoard(refreshDuration);
            }
        }

        void RefreshLiveLeaderBoard(float speed)
        {
            // find players out of the list
            List<Opponent> li = List;
            // The i-- after RemoveAt keeps the index on the element that moved into slot i. For
            // example, removing slot 2 of 5 makes the old slot 3 the new slot 2, and that row is
            // checked next.
            for (int i = 0; i < _players.Count; i++)
            {
                if (!li.Contains(_players[i].Opponent))
                {
                    _players[i].transform.SetParent(null);
                    Destroy(_players[i].gameObject);
                    _players.RemoveAt(i);
                    i--;
                }
            }

            // if some are missing in the list of players compared to leaderboard
            if (_players.Count < li.Count)
            {
                // for each member in the leaderboard
                foreach (Opponent leaderboardOpponent in List)
                {
                    // do we have him in our list ?
                    bool found = false;
                    // The opponent counts as present if any existing row already holds it.
                    foreach (CineMachineReplayRacer rp in _players)
                    {
                        if (rp.Opponent == leaderboardOpponent)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        // add him if he is missing
                        CineMachineReplayRacer instance = Instantiate(playerTemplate, playerTemplate.transform.parent);
                        // Each new row is a clone of the hidden template under the same parent;
                        // Init binds the opponent, the replay manager and the label height.
                        instance.Init(leaderboardOpponent, _replayManager, playerLabelHeight);
                        _players.Add(instance);
                    }
                }

                // if we've just added the first members, select the first one
                if (!_ready)
                {
                    // _ready is never reset in this class, so only the first population selects
                    // row 0. With 4 rows, the toggles become on, off, off, off.
                    _ready = true;
                    for (int i = 0; i < _players.Count; i++)
                    {
                        _players[i].toggle.isOn = (i == 0);
                    }
                }
            }

            // Update the list based on the leaderboard
            for (int i = 0; i < _players.Count; i++)
            {
                // The row pitch is the label height plus spacing (30 + 5 = 35 by default). When a
                // row reports a switch, every row whose opponent is first has its toggle turned
                // on.
                bool hasSwitched = _players[i].Refresh(playerLabelHeight + ySpacing, speed);
                if (hasSwitched)
                {
                    for (int j = 0; j < _players.Count; j++)
                    {
                        if (_players[j].OpponentIsFirst)
                        {
                            _players[j].toggle.isOn = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first row whose toggle is on, or -1 when none is on; setting an
        /// index that is out of range does nothing.
        /// </summary>
        public int TargetPlayerIndex
        {
            get
            {
                for (int i = 0; i < _players.Count; i++)
                {
                    if (_players[i].toggle.isOn)
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                if (value >= 0 && value < _players.Count)
                {
                    _players[value].toggle.isOn = true;
                }
            }
        }
    }
}
