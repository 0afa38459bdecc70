/*
 * Drives one row of the replay racer list. Init sizes the row to its parent's width and the given
 * height, stores the opponent and manager, and wires the toggle so switching it on asks the
 * manager to track that opponent's bike. Update re-checks the toggle when the manager tracks that
 * bike by other means, and Refresh shows or hides the row, tweens it to its rank slot and reports
 * a lost selection.
 */
using DG.Tweening;
using Meltetor.StateMachines;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VRacer.UI.View
{
    public class CineMachineReplayRacer : MonoBehaviour
    {
        private CineMachineReplayManagerBase _replayManager;
        private Opponent _opponent;

        public TextMeshProUGUI label;
        public Toggle toggle;

        /// <summary>
        /// True only for the first-placed opponent that has a bike attached.
        /// </summary>
        public bool OpponentIsFirst => _opponent != null && _opponent.rankInRace == 1 && _opponent.bike != null;

        public Opponent Opponent => _opponent;

        public void Init(Opponent o, CineMachineReplayManagerBase c, float height)
        {
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                transform.parent.GetComponent<RectTransform>().rect.width);
            GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

            gameObject.SetActive(true);
            _opponent = o;
            _replayManager = c;
            label.text = _opponent.name;
            toggle.onValueChanged.AddListener(x =>
            {
                if (x)
                {
                    _replayManager.PrepareTarget(_opponent.bike);
                }
            });
        }

        private void Update()
        {
            // Setting isOn here also fires the Init listener, so the manager is asked to prepare
            // the same bike again.
            if (_replayManager != null && _replayManager.TrackedObject == _opponent.bike && !toggle.isOn)
            {
                toggle.isOn = true;
            }
        }

        public bool Refresh(float ySpacing, float speed)
        {
            gameObject.SetActive(_opponent.bike.Visible);
            // Hide main bike depending of spectatorship
            if (_opponent.bike == Globals.MainBike &&
                (Globals.photon.Spectator ||
                 JMonoSingleton<StateManager>.Instance.GetStateMachine("ui").CurrentStateId ==
                 "spectator"))
            {
                return false;
            }

            // Rank 1 sits at y 0 and rank 3 at -2 * ySpacing; the tween runs over speed seconds.
            if (_opponent.bike.Visible)
            {
                // Move the element to it's corresponding Y
                transform.DOLocalMoveY(-(_opponent.rankInRace - 1) * ySpacing, speed);
            }

            return !_opponent.bike.Visible && toggle.isOn; // Reports broken target replay
        }
    }
}
