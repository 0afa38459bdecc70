/*
 * Turns a player's race statistics into a points breakdown. Between Init and Dispose, ScoreDetails
 * collects the statistics by subscribing to pickup and lap events, and its Update samples speed
 * and rank. A ScoreCalculator for the mode, fetched through ScoreCalculatorData, weights each
 * statistic from Globals.ScoreDetails into a labelled line and sums the positive lines as the
 * total. A negative weight hides a line, zero shows it without points, and a positive weight
 * scores it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.DataModel
{
    [CreateAssetMenu(fileName = "ScoreCalculatorData", menuName = "VRacer/ScoreCalculatorData", order = 1)]
    public class ScoreCalculatorData : ScriptableObject
    {
        [SerializeField] public List<ScoreCalculator> entry;

        public ScoreCalculator GetCalculator(GameMode mode)
        {
            foreach (var cal in entry)
            {
                if (cal.mode == mode)
                {
                    // In MineAttack the time weight is replaced from the race settings and written
                    // into the shared calculator object; the check reads the current game mode,
                    // not the mode argument.
                    if (Globals.GameContext.gameMode == GameMode.MineAttack)
                        cal.time = JMonoSingleton<MineAttackRaceState>.Instance.settings.pointsPerSecond / 1000f;
                    return cal;
                }
            }
            // Null when no calculator is set up for the mode.
            return null;
        }
    }
    
    [Serializable]
    public class ScoreDetails
    {
        public int rank;
        /// <summary>
        /// Stays -1 until the end line is crossed.
        /// </summary>
        public int time = -1;
        public int maxSpeed;

        /// <summary>
        /// Starts large enough for Min to take the first lap time.
        /// </summary>
        public int fastestLap = 1000000;
        public int perfectLaps;
        public int collectedPickups;
        public int kills;
        public int hits;
        public int gateCombo;
        public int mineCombo;

        /// <summary>
        /// Must be paired with Dispose, which removes the same three handlers; also sets the
        /// perfect-lap flag for the first lap.
        /// </summary>
        public void Init()
        {
            JMonoSingleton<PickupManager>.Instance.OnPlayerCollectPickup += OnCollectPickup;
            Globals.MainBike.progress.OnNewLap += OnNewLap;
            Globals.MainBike.progress.OnCrossEndLine += OnCrossEndLine;
            Globals.MainBike.FloorCollision.perfectLap = true;
        }

        /// <summary>
        /// The owner calls this each frame; it keeps the highest speed seen without turbo and the
        /// latest race rank.
        /// </summary>
        public void Update()
        {
            maxSpeed = Mathf.Max(maxSpeed, Mathf.RoundToInt(Globals.MainBike.Gears.CurrentSpeedWithoutTurbo));
            rank = JMonoSingleton<OpponentManager>.Instance.Player.rankInRace;
        }

        public void Dispose()
        {
            JMonoSingleton<PickupManager>.Instance.OnPlayerCollectPickup -= OnCollectPickup;
            Globals.MainBike.progress.OnNewLap -= OnNewLap;
            Globals.MainBike.progress.OnCrossEndLine -= OnCrossEndLine;
        }

        void OnCollectPickup()
        {
            collectedPickups++;
        }

        public void OnHitOpponent()
        {
            hits++;
        }

        public void OnKillOpponent()
        {
            kills++;
        }

        void OnNewLap(int lap, int totalLapCount)
        {
            // A positive lap means lap-1 has just finished and has a lap time; lap 0 has none.
            if (lap > 0)
            {
                fastestLap = Mathf.Min(fastestLap, Globals.MainBike.progress.LapTime(lap - 1));
                // The flag was set when this lap started; if it is still set, the lap counts as
                // perfect, but the announcement plays only while the game state id contains
                // racing.
                if (Globals.MainBike.FloorCollision.perfectLap)
                {
                    if(JMonoSingleton<Meltetor.StateMachines.StateManager>.Instance.GetStateMachine("game").CurrentStateId.Contains("racing"))
                        Globals.MainBike.Announce(AnnounceEvent.PerfectLap);
                    perfectLaps++;
                }
            }

            // Sets the flag again for the lap that is starting.
            Globals.MainBike.FloorCollision.perfectLap = true;
        }

        void OnCrossEndLine()
        {
            time = Globals.MainBike.progress.FinalTimeInt;
        }
    }

    [Serializable]
    public class ScoreCalculator
    {
        public GameMode mode;
        /// <summary>
        /// Weights per statistic: a negative value leaves the line out, zero shows it with -1
        /// points, and a positive value scores it.
        /// </summary>
        [SerializeField] public float time = -1;
        [SerializeField] public float rank = -1;
        [SerializeField] public float fastestLap = -1;
        [SerializeField] public float maxSpeed = -1;
        [SerializeField] public float perfectLaps = -1;
        [SerializeField] public float collectedPickups = -1;
        [SerializeField] public float kills = -1;
        [SerializeField] public float hits = -1;
        [SerializeField] public int gateCombo = -1;
        [SerializeField] public int mineCombo = -1;
        /// <summary>
        /// A non-negative value replaces the whole computed total.
        /// </summary>
        [SerializeField] public int totalScoreOverride = -1;

        public int GetTotalScore()
        {
            if (totalScoreOverride >= 0)
                return totalScoreOverride;

            // Tuple items are the label key, the raw value, whether the value is a time, and the
            // points (-1 when unscored).
            List<Tuple<string, int, bool, int>> list = ItemsToDisplay;
            int score = 0;
            foreach (var entry in list)
            {
                if(entry.Item4>0)
                    score += entry.Item4;
            }
            return score;
        }

        public List<Tuple<string, int, bool, int>> ItemsToDisplay
        {
            get
            {
                ScoreDetails details = Globals.ScoreDetails;
                List<Tuple<string, int, bool, int>> items = new List<Tuple<string, int, bool, int>>();

                if (mode == GameMode.MineAttack)
                {
                    // MineAttack scores elapsed time directly; other modes score the time left
                    // under 600000, so time 450000 with weight 0.01 scores 1500, and times over
                    // the cap score 0.
                    AddTime(items, "scoreTime", details.time, 0, time);
                }
                else
                {
                    AddTime(items, "scoreTime", details.time, 600000, time);
                }
                
                // Rank scores from 6 down, so 1st place with weight 100 scores 500.
                Add(items, "scoreRank", details.rank, rank, 6);
                // The fastest lap scores its margin under 180000.
                AddTime(items, "scoreFastestLap", details.fastestLap, 180000, fastestLap);
                Add(items, "scoreMaxSpeed", details.maxSpeed, maxSpeed);
                Add(items, "scorePerfectLaps", details.perfectLaps, perfectLaps);
                Add(items, "scoreCollectedPickups", details.collectedPickups, collectedPickups);
                Add(items, "scoreHits", details.hits, hits);
                Add(items, "scoreKills", details.kills, kills);
                Add(items, "scoreGateCombo", details.gateCombo, gateCombo);
                Add(items, "scoreMineCombo", details.mineCombo, mineCombo);

                return items;
            }
        }


        /// <summary>
        /// The weight comes before subtractFrom here, the reverse of AddTime. Points are
        /// (subtractFrom - value) when subtractFrom is positive, otherwise value, times the weight,
        /// rounded and floored at 0.
        /// </summary>
        private void Add(List<Tuple<string, int, bool, int>> list, string label, int value, float multiplier, int subtractFrom=0)
        {
            if (multiplier < 0)
                return;
            list.Add(new Tuple<string, int, bool, int>(label, value, false, multiplier > 0 ? Mathf.Max(0, Mathf.RoundToInt((subtractFrom>0 ? subtractFrom  - value : value) * multiplier)) : -1));
        }

        private void AddTime(List<Tuple<string, int, bool, int>> list, string label, int value, int subtractFrom, float multiplier)
        {
            if (multiplier < 0)
                return;
            list.Add(new Tuple<string, int, bool, int>(label, value, true, multiplier > 0 ? Mathf.Max(0, Mathf.RoundToInt((subtractFrom>0 ? subtractFrom  - value : value) * multiplier)) : -1));
        }
    }
}
