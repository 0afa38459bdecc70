/*
 * Describes one race in a career graph: its mode, track, lap and weapon settings, its links to
 * other node uids, and its gold, silver and bronze goals for time or score. The graph passes
 * itself and history entries in, and the node turns an entry into a medal (2 gold, 1 silver, 0
 * bronze, -1 none). Time goals decide the medal for Challenge, finishing rank for Combat and
 * Eliminator, and score goals for MineAttack. Credit and XP rewards come from a shared Progression
 * table keyed by rank and difficulty, and a first or improved medal also hands the node's unlock
 * item to the UnlockManager. The shape of linksTo alone decides whether the node is a final cup or
 * a semifinal cup.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using VRacer.UI.View;

using Random = UnityEngine.Random;

namespace VRacer.DataModel
{
    
    [System.Serializable]
    public class CareerNode
    {
        [SerializeField] public int uid;
        [SerializeField] public string inspectorName;
        [SerializeField] public string tooltip;
        [SerializeField] public Sprite overrideIcon;
        [SerializeField] public Vector3 position;
        /// <summary>
        /// Uids of the nodes a medal here unlocks; this list also decides Cup, so editing it
        /// changes the node's role.
        /// </summary>
        [SerializeField] public List<int> linksTo = new List<int>();
        
        [SerializeField] public GameMode type;
        [SerializeField] public int difficulty;
        [SerializeField] public int gearSettings;
        /// <summary>
        /// Validate overrides this value for MineAttack and Eliminator.
        /// </summary>
        [SerializeField] public int lapCount=3;

        [SerializeField] public bool useSettingsOverrides;
        [SerializeField] public SettingsOverride overrides = new SettingsOverride();
        public static List<Pickup> CareerWeaponList { get; set; }

        [HideInInspector]
        [SerializeField] public int[] unlockItemData = new int[3];
        [HideInInspector]
        [SerializeField] public Unlocked.Type unlockItem;

        /// <summary>
        /// Indexed gold, silver, bronze; time goals grow with the index because a slower time earns
        /// a lower medal.
        /// </summary>
        [SerializeField] public float[] _medalTimeMultiplier = new float[]{1f, 1.04f, 1.1f};

        /// <summary>
        /// Score goals shrink with the index because a lower score earns a lower medal.
        /// </summary>
        [SerializeField] public float[] _medalScoreMultiplier = new float[]{1f, 0.8f,0.6f};

        /// <summary>
        /// Zero means the silver or bronze goal is derived from the gold value and the multipliers;
        /// a positive value overrides it.
        /// </summary>
        [SerializeField] public int silverTime;
        [SerializeField] public int bronzeTime;
        [SerializeField] public int medalTime=100000;
        [SerializeField] public int silverScore;
        [SerializeField] public int bronzeScore;
        [SerializeField] public int medalScore = 50000;
        [SerializeField] public int trackId = 1;

        [SerializeField] public float creditMultiplier =1f;
        [SerializeField] public float xpMultiplier = 1f;

        public CupType Cup
        {
            get
            {
                // No links makes the final cup and exactly one link to itself makes a semifinal
                // cup; any other shape is None.
                if (linksTo == null || linksTo.Count == 0)
                    return CupType.Complete;

                if (linksTo.Count == 1 && linksTo[0] == uid)
                    return CupType.SubBranch;

                return CupType.None;
            }
        }

        public void MakeSubBranch()
        {
            linksTo.Clear();
            linksTo.Add(uid);
        }

        public void MakeFinalEvent()
        {
            linksTo.Clear();
        }

        public void AutoComputeTime()
        {
            // With medalTime 100000 this gives silver 104000 and bronze 110000.
            silverTime = Mathf.RoundToInt(medalTime * _medalTimeMultiplier[1]);
            bronzeTime= Mathf.RoundToInt(medalTime * _medalTimeMultiplier[2]);
        }
        
        public void AutoComputeScore()
        {
            // With medalScore 50000 this gives silver 40000 and bronze 30000.
            silverScore = Mathf.RoundToInt(medalScore * _medalScoreMultiplier[1]);
            bronzeScore= Mathf.RoundToInt(medalScore * _medalScoreMultiplier[2]);
        }

        public int[] ChallengeGoals
        {
            // Ordered gold, silver, bronze; a new array is built on each read.
            get { return IsTimeScore ? TimeChallengeGoals : ScoreChallengeGoals; }
        }

        public bool IsRankMode
        {
            get
            {
                return Globals.IsRankMode(type);
            }
        }

        public bool IsTimeScore
        {
            get
            {
                return Globals.GameContext.IsTimeScoreMode(type);
            }
        }


        /// <summary>
        /// Static cache shared by all nodes: it is filled from Globals.Settings.ProgressionToUse on
        /// first use and not read again afterwards.
        /// </summary>
        [NonSerialized]
        static Progression _progression;

        protected Progression Progression
        {
            get
            {
                if (_progression == null)
                    _progression = Globals.Settings.ProgressionToUse;
                return _progression;
            }
        }

        private static float[] _rewardMultiplier = new float[]{1f,0.5f,0.25f};


        int[] TimeChallengeGoals
        {
            get
            {
                // Gold always comes from the multiplier; silver and bronze use the stored value
                // when it is positive.
                return new int[]
                {
                    Mathf.RoundToInt(medalTime * _medalTimeMultiplier[0]),
                    Mathf.RoundToInt(silverTime>0 ? silverTime : medalTime * _medalTimeMultiplier[1]),
                    Mathf.RoundToInt(bronzeTime > 0 ? bronzeTime : medalTime * _medalTimeMultiplier[2])
                };
            }
        }

        int[] ScoreChallengeGoals
        {
            get
            {
                return new int[]
                {
                    Mathf.RoundToInt(medalScore * _medalScoreMultiplier[0]),
                    Mathf.RoundToInt(silverScore>0 ? silverScore : medalScore *  _medalScoreMultiplier[1]),
                    Mathf.RoundToInt(bronzeScore>0 ? bronzeScore : medalScore *  _medalScoreMultiplier[2])
                };
            }
        }

        /// <summary>
        /// Runtime-only values, since Unity does not serialize auto-properties;
        /// CareerGraph.RefreshStatus sets Unlocked.
        /// </summary>
        public int ControlId { get; set; }
        public bool Unlocked { get; set; }

        public override string ToString()
        {
            // Builds a multi-line label: uid and mode, laps for Challenge and Combat, weapon and
            // turbo overrides, then the XP and credits a first place would pay, and finally the
            // tooltip.
            string displayName = uid.ToString() + "\n" + type.ToString();
            if (type == GameMode.Challenge || type == GameMode.Combat)
                displayName += "\n" + lapCount.ToString() + " laps";
            
            switch (type)
            {
                case GameMode.Challenge:
                    if (useSettingsOverrides && overrides.turbo)
                        displayName += "\nTurbo";
                    break;
                case GameMode.Combat:
                case GameMode.Eliminator:
                {
                    if (useSettingsOverrides)
                    {
                        if (!overrides.weapons)
                            displayName += "\nNo weapons";
                        else if (overrides.availableWeapons.Count > 0)
                        {
                            displayName += "\n";
                            foreach (Pickup pick in overrides.availableWeapons)
                            {
                                displayName += pick.ToString() + ",";
                            }
                        } else
                            displayName += " \nAll weapons";

                        if(overrides.turbo)
                            displayName += "\nTurbo";
                    } 
                    break;
                }
            }
            
            displayName += string.Format("\nXP:{0} Credits:{1}", GetXpForRace(1), GetCreditsForRace(1));
            if ( !string.IsNullOrEmpty(tooltip))
                displayName += "\ntip:"+tooltip;
            return displayName;
        }

        public int AchievedMedalForSingleEntry(CareerGraph graph, CareerHistoryEntry h)
        {
            // An entry from another career never yields a medal.
            if (graph.uid != h.CareerId)
                return -1;
            
            switch (type)
            {
                case GameMode.Challenge:
                {
                    var timeMedal = TimeChallengeGoals;
                    // Goals are checked from gold down: with goals {100000, 104000, 110000}, a
                    // time of 103000 misses gold, meets silver and returns 1.
                    for (int i = 0; i < 3; i++)
                    {
                        if (h.time <= timeMedal[i])
                            return 2 - i;
                    }
                    break;
                }
                case GameMode.Eliminator:
                case GameMode.Combat: {
                    // Rank maps straight to a medal: 1st gives 2, 2nd gives 1, 3rd gives 0, and
                    // lower placings fall through to -1.
                    if(h.rank <= 3)
                        return 3 - h.rank;
                    break;
                }
                case GameMode.MineAttack: {
                    var scoreMedal = ScoreChallengeGoals;
                    for (int i = 0; i < 3; i++)
                    {
                        // Scores must reach the goal from above: with goals {50000, 40000, 30000},
                        // a score of 45000 gives silver (1).
                        if(h.score >= scoreMedal[i])
                            return 2 - i;   
                    }
                    break;
                }
            }

            // Modes not listed here, and results that miss every goal, get no medal.
            return -1;
        }

        public int AchievedScore(CareerGraph career)
        {
            // Returns the first matching entry's raw figure in the mode's own unit, or -1 when the
            // node has no entry.
            foreach (var entry in career.History)
            {
                if (entry.CareerId == career.uid && entry.NodeId == uid)
                {
                    switch (type)
                    {
                        case GameMode.Challenge:
                            return entry.time;
                        case GameMode.Combat:
                        case GameMode.Eliminator:
                            return entry.rank;
                        case GameMode.MineAttack:
                            return entry.score;
                    }
                    return entry.rank;
                }
            }           
            return -1;
        }
        
        public int AchievedMedal(CareerGraph career)
        {
            // Only the first entry found for this node is considered.
            foreach (CareerHistoryEntry entry in career.History)
            {
                if (entry.CareerId == career.uid && entry.NodeId == uid)
                {
                    return AchievedMedalForSingleEntry(career, entry);
                }
            }

            return -1;

        }

        public int GetCredits(CareerGraph career, CareerHistoryEntry previous, CareerHistoryEntry history)
        {
            var previousMedal = -1;
            var medal = AchievedMedalForSingleEntry(career, history);

            if (previous != null)
                previousMedal = AchievedMedalForSingleEntry(career, previous);

            // Medals become ranks: gold 1, silver 2, bronze 3, none 4; a missing previous entry
            // also counts as rank 4.
            var rank = 3-medal;
            var prevRank = 3 - previousMedal;

            // No medal this time: pays the plain progression credits for rank 4, without
            // creditMultiplier.
            if (rank > 3)
            {
                return Progression.GetCredits(rank, difficulty);
            }

            // A medal was held before and was not beaten: pays the plain credits for the new rank,
            // without the multiplier or the unlock item.
            if (prevRank <= 3 && rank >= prevRank)
            {
                return Progression.GetCredits(rank, difficulty);
            }
            
            // First or improved medal: pays the multiplied credits for the new rank minus those
            // for the previous one; going from bronze to gold pays GetCreditsForRace(1) minus
            // GetCreditsForRace(3).
            int credit = GetCreditsForRace(rank) - (prevRank <= 3 ? GetCreditsForRace(prevRank) : 0);
            // GetCredits and GetXP each run this on a first or improved medal.
            CollectUnlockItem();
            return credit;

        }

        public int GetCreditsForRace(int rank)
        {
            return Mathf.RoundToInt(creditMultiplier*Progression.GetCredits(rank, difficulty));
        }
        
        /// <summary>
        /// Same branching as GetCredits, applied to the XP table and xpMultiplier.
        /// </summary>
        public int GetXP(CareerGraph career, CareerHistoryEntry previous, CareerHistoryEntry history)
        {
            var previousMedal = -1;
            var medal = AchievedMedalForSingleEntry(career, history);

            if (previous != null)
                previousMedal = AchievedMedalForSingleEntry(career, previous);

            var rank = 3-medal;
            var prevRank = 3 - previousMedal;
            
            if (rank > 3)
            {
                return Progression.GetXP(rank, difficulty);
            }

            if (prevRank <= 3 && rank >= prevRank)
            {
                return Progression.GetXP(rank, difficulty);
            }
            
            int xp = GetXpForRace(rank) - (prevRank <= 3 ? GetXpForRace(prevRank) : 0);
            CollectUnlockItem();
            return xp;

        }

        public int GetXpForRace(int rank)
        {
            return Mathf.RoundToInt(xpMultiplier*Progression.GetXP(rank, difficulty));
        }

        void CollectUnlockItem()
        {
            if (unlockItem != global::VRacer.DataModel.Unlocked.Type.None)
            {
                JMonoSingleton<UnlockManager>.Instance.UnlockFromCareerMode(unlockItem, unlockItemData);
            }
        }

        public void Validate()
        {
            // Forces the lap counts these modes use: 1000 for MineAttack and 5 for Eliminator;
            // CareerGraph's OnValidate calls this.
            if (type == GameMode.MineAttack)
                lapCount = 1000;
            if (type == GameMode.Eliminator)
                lapCount = 5;
        }

        public enum CupType
        {
            None, // invalid
            Complete, // the final cup
            SubBranch // the semifinal cup
        }
    }

    [System.Serializable]
    public class SettingsOverride
    {
        /// <summary>
        /// ToString reads these values only when the node's useSettingsOverrides is set.
        /// </summary>
        [SerializeField] public bool turbo= true;
        // enabled/disabled weapons
        [SerializeField] public bool weapons= true;
        // if empty -> all weapons, if specific : fixed loadout
        [SerializeField] public List<Pickup> availableWeapons;
    }
}
