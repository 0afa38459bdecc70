/*
 * Holds the settings of one race (track, laps, AI count, gear, difficulty, weapon and scoring
 * flags) and works out from them what the rest of the game asks about that race. Init fills the
 * fields once from the game type and mode, reading the player's quick-race, free-race and
 * time-trial choices from the local settings singleton. Refresh re-reads the player-editable
 * subset before each run and clears raceValid. InitChallengeGoals loads three score thresholds
 * from track data, and RefreshRank compares a finished score against them. ComputeXP and
 * ComputeCredits turn the resulting rank into rewards scaled by difficulty, and Serialize and
 * Deserialize move a nine-field subset through a pipe-separated string.
 */
using System;

namespace VRacer.DataModel
{
    [Serializable]
    public class GameContext
    {
        #region vars
        public string trackId;
        public int lapCount = 2;
        public bool turbo;
        public bool weapons;
        public bool energyBar = false;
        public bool neon = false;
        public int aiCount;
        /// <summary>
        /// For combat/elim this is the listed gear settings in settings, note that it's not gear settings in later gamemodes
        /// </summary>
        public int gearSettingsIndex = 0;
        /// <summary>
        /// For timeTrial which does not allow for AI this value is ignored
        /// </summary>
        public int difficulty;
        public bool collisions;
        public bool recordWeaponEvents;
        public bool recordOpponents;
        public int sortIndex;
        /// <summary>
        /// Three thresholds ordered from rank 1 to rank 3. RefreshRank treats a zero in the first
        /// slot as no goals and keeps the rank it is given.
        /// </summary>
        public int[] challengeGoals = new int[3];
        public bool penalties;
        /// <summary>
        /// Cleared by Refresh before every run. Init sets it true only in the Training and
        /// MineAttack branches.
        /// </summary>
        public bool raceValid = false;
        public int previousPersonalHighScore;
        /// <summary>
        /// gameType is checked before gameMode in Init and Refresh. MultiPlayer, WeeklyChallenge,
        /// Training and (in Refresh) Career settle the settings on their own, and only other types
        /// fall through to the per-mode branches.
        /// </summary>
        public GameType gameType;
        public GameMode gameMode;
        #endregion


        public bool ShowEnergyBar
        {
            get
            {
                return energyBar;
            }
        }

        /// <summary>
        /// Builds a filter matching entries with this context's difficulty, its single mode and
        /// type, its lap count and its gear index, which is stored as engine.
        /// </summary>
        public RaceEntryFilter Filter()
        {
            RaceEntryFilter filter = new RaceEntryFilter();
            filter.difficulty = difficulty;
            filter.mode.Add(gameMode);
            filter.type.Add(gameType);
            filter.track = -1;
            int trackIdInt;
            // TryParse leaves trackIdInt at 0 when parsing fails, so only a numeric id replaces
            // the -1 set above.
            if (int.TryParse(trackId, out trackIdInt))
                filter.track = trackIdInt;
            filter.lapCount = lapCount;
            filter.engine = gearSettingsIndex;
            return filter;
        }

        /// <summary>
        /// True when trackId is not an integer or lies outside 0..1000: "abc" and "1500" count as
        /// custom, while "0" and "42" do not.
        /// </summary>
        public bool IsCustomTrack
        {
            get
            {
                int mine;
                // track ids should never exceed 1000
                return !int.TryParse(trackId, out mine) || mine < 0 || mine > 1000;
            }
        }

        public bool IsTimeScore
        {
            get { return IsTimeScoreMode(gameMode); }
        }

        /// <summary>
        /// Only TimeTrial scores by time, where RefreshRank treats a lower score as better; every
        /// other mode scores points, where higher is better.
        /// </summary>
        public bool IsTimeScoreMode(GameMode mode)
        {
            return mode == GameMode.TimeTrial;
        }

        /// <summary>
        /// Passes IsTimeScore so the track description can return time or points goals. An unknown
        /// trackId gets the fixed descending goals 100000, 80000 and 60000.
        /// </summary>
        public void InitChallengeGoals(TrackDescData data)
        {
            TrackDesc desc = data.GetTrackById(trackId);
            if (desc != null)
            {
                challengeGoals = desc.GetChallengeGoals(IsTimeScore);
            }
            else
            {
                challengeGoals = new int[3] { 100000, 80000, 60000 };
            }
        }

        /// <summary>
        /// If we are beating a challenge, we return that rank, otherwise we return rank when setting ChallengeIsRank = true
        /// </summary>
        public int RefreshRank(int score, int rank)
        {
            // Weekly challenges always come back as rank 4 from here.
            if (gameType == GameType.WeeklyChallenge)
            {
                return 4;
            }
            // Goals apply only when set (first goal nonzero) and Globals.ChallengeIsRank is off;
            // otherwise the race rank passes through unchanged. The first goal met wins: with
            // point goals 100000, 80000, 60000, a score of 85000 misses the first, meets the
            // second and returns 2, and a score under all three returns 4.
            if (challengeGoals[0] != 0 && !Globals.ChallengeIsRank)
            {
                for (int i = 0; i < challengeGoals.Length; i++)
                {
                    // In time scoring a score at or under a goal meets it, so 70000 against goals
                    // 60000, 80000, 100000 returns 2.
                    if (IsTimeScore)
                    {
                        if (score <= challengeGoals[i])
                        {
                            return i + 1;
                        }
                    }
                    else
                    {
                        if (score >= challengeGoals[i])
                        {
                            return i + 1;
                        }
                    }
                }
                return 4;
            }
            return rank;
        }

        /// <summary>
        /// Weight 4, 2 and 1 for ranks 1 to 3 and 0 for any other rank, multiplied by difficulty +
        /// 1, plus one. Rank 1 at difficulty 2 gives 1 + 3 × 4 = 13, and rank 4 gives 1 at any
        /// difficulty.
        /// </summary>
        public int ComputeXP(int rank)
        {
            int ret = 0;
            switch (rank)
            {
                case 1:
                    ret = 4;
                    break;
                case 2:
                    ret = 2;
                    break;
                case 3:
                    ret = 1;
                    break;
            }
            return 1 + (1 + difficulty) * ret;
        }

        /// <summary>
        /// Base credits are 1000, 600 and 300 for ranks 1 to 3 and 100 otherwise, raised by half
        /// the base per difficulty step. Rank 2 at difficulty 1 gives 600 × 1.5 = 900, and rank 5
        /// at difficulty 2 gives 100 × 2 = 200.
        /// </summary>
        public int ComputeCredits(int rank)
        {
            int ret = 100;
            switch (rank)
            {
                case 1:
                    ret = 1000;
                    break;
                case 2:
                    ret = 600;
                    break;
                case 3:
                    ret = 300;
                    break;
            }
            return UnityEngine.Mathf.RoundToInt(ret * (1f + difficulty * 0.5f));
        }

        #region custom serialization
        /// <summary>
        /// Settles the race from gameType first and, for other types, from gameMode, taking the
        /// player's chosen values from local settings. Fields that a branch does not touch keep
        /// their earlier values, so an unlisted mode gets only the common defaults set after the
        /// weekly-challenge return.
        /// </summary>
        public void Init()
        {
            LocalSettings settings = JMonoSingleton<LocalSettingsManager>.Instance.Settings;
            penalties = gameMode == GameMode.TimeTrial;

            // we need to track penalties for the challenges
            if (gameType == GameType.WeeklyChallenge)
            {
                return;
            }
            // Common defaults for every non-weekly race. The branches below override them:
            // TimeTrial lowers lapCount to 2 and MineAttack raises it.
            lapCount = 3;
            neon = false;
            raceValid = false;
            switch (gameType)
            {
                case GameType.MultiPlayer:
                    {
                        difficulty = 1; // veteran
                        weapons = true;
                        energyBar = weapons;
                        turbo = true;
                        collisions = true;
                        gearSettingsIndex = 0; // combat gear settings
                        penalties = false;
                    }
                    break;
                case GameType.WeeklyChallenge:
                    {
                        aiCount = 0;
                        penalties = true;
                    }
                    break;
                case GameType.Training:
                    {
                        trackId = "1";
                        lapCount = 2;
                        aiCount = 0;
                        penalties = false;
                        gearSettingsIndex = 0;
                        turbo = false;
                        collisions = true;
                        weapons = false;
                        energyBar = weapons;
                        raceValid = true;
                    }
                    break;

                default:
                    switch (gameMode)
                    {
                        default:
                            break;

                        case GameMode.MineAttack:
                            // We need to finish lap otherwise no score gets computed
                            lapCount = 1000;
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value;
                            collisions = true;
                            weapons = false;// AI will collect items if true
                            aiCount = 0;
                            turbo = false; // mine attack toggle button is gone so force it to be off
                            energyBar = true;
                            recordWeaponEvents = true;
                            neon = true;
                            raceValid = true;
                            break;

                        case GameMode.Combat:
                            lapCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceLength.Value;
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value;
                            gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.combatGearSettings.Value;
                            collisions = true;
                            aiCount = 5;
                            turbo = true;
                            weapons = true;
                            energyBar = weapons;
                            recordWeaponEvents = true;
                            recordOpponents = true;
                            break;

                        case GameMode.Eliminator:
                            aiCount = 5;
                            // Eliminator runs one lap per AI opponent, so five AI give five laps.
                            lapCount = aiCount;
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value;
                            gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.combatGearSettings.Value;
                            collisions = true;
                            turbo = true;
                            weapons = true;
                            energyBar = weapons;
                            recordWeaponEvents = true;
                            recordOpponents = true;
                            neon = true;
                            break;

                        case GameMode.TimeTrial:
                            lapCount = 2; // must be 2 laps because of our ghost recording system
                            aiCount = 0;
                            collisions = false;
                            gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.timeTrialGearSettings.Value;
                            // In time trial the gear setting doubles as difficulty, so ComputeXP
                            // and ComputeCredits scale with the chosen gear.
                            difficulty = gearSettingsIndex;
                            turbo = false;
                            weapons = false;
                            energyBar = weapons; // false
                            recordWeaponEvents = false;
                            recordOpponents = false;
                            break;

                        case GameMode.FreeForAll:
                            lapCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceLength.Value;
                            aiCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceAiCount.Value;
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceAiDifficulty.Value;
                            weapons = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceWeapons.Value;
                            energyBar = weapons;
                            turbo = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceTurbo.Value;
                            collisions = true;
                            gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceGearSettings.Value;
                            recordWeaponEvents = true;
                            recordOpponents = true;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Make sure players don't fiddle with their settings between runs
        /// </summary>
        public void Refresh()
        {
            // These need refreshing every time as Init() is only called once becuase this class is accessed directly
            raceValid = false;
            // A "-1" track id skips all re-reading, but raceValid has already been cleared above.
            if (trackId == "-1")
            {
                return;
            }
            LocalSettings settings = JMonoSingleton<LocalSettingsManager>.Instance.Settings;
            // Only weekly challenges and the single-player modes below re-read settings;
            // MultiPlayer and Career keep what they already hold.
            switch (gameType)
            {
                case GameType.MultiPlayer:
                    // all the settings are set by the server
                    break;

                case GameType.Career:
                    // all the settings are set by the GameContext
                    break;

                case GameType.WeeklyChallenge:
                    aiCount = 0;
                    // Lap count and turbo come from the weekly challenge manager's context, while
                    // gear and difficulty both come from the chosen league.
                    lapCount = JMonoSingleton<WeeklyChallengeManager>.Instance.Context.lapCount;
                    turbo = JMonoSingleton<WeeklyChallengeManager>.Instance.Context.turbo;
                    weapons = false;
                    energyBar = false; // not visible and not needed in this mode
                    collisions = false;
                    gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.weeklyChallengeLeague.Value;
                    difficulty = gearSettingsIndex;
                    neon = false;
                    penalties = true;
                    break;

                default:
                    switch (gameMode)
                    {
                        case GameMode.MineAttack:
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value;
                            break;

                        case GameMode.Combat:
                            lapCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceLength.Value;
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value;
                            break;

                        case GameMode.Eliminator:
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.quickRaceAiDifficulty.Value;
                            break;

                        case GameMode.TimeTrial:
                            // On each refresh the time-trial lap count is taken from the
                            // time-trial race-length setting.
                            lapCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.timeTrialRaceLength.Value;
                            aiCount = 0;
                            break;

                        case GameMode.FreeForAll:
                            lapCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceLength.Value;
                            aiCount = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceAiCount.Value;
                            difficulty = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceAiDifficulty.Value;
                            weapons = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceWeapons.Value;
                            energyBar = weapons;
                            turbo = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceTurbo.Value;
                            gearSettingsIndex = JMonoSingleton<LocalSettingsManager>.Instance.Settings.freeRaceGearSettings.Value;
                            recordOpponents = true;
                            break;
                    }
                    break;
            }
        }
        public string TrackName(TrackDescData data)
        {
            // Falls back to the track id if the track is not in the data.
            TrackDesc desc = data.GetTrackById(trackId);
            return desc != null ? desc.name : trackId;
        }

        // custom serialization is used to ensure that GameContext has no external dependencies
        public string Serialize()
        {
            // The string carries no mode, so gameMode is derived from weapons before writing:
            // weapons on means Combat and off means TimeTrial. Deserialize applies the same rule.
            gameMode = weapons ? GameMode.Combat : GameMode.TimeTrial;
            // Nine fields in fixed order, with bools printed as True or False, for example
            // "5|3|True|False|0|1|False|False|True". The order must match the token indices in
            // Deserialize.
            return trackId + "|" + lapCount + "|" + turbo + "|" + weapons + "|" + aiCount + "|" + gearSettingsIndex + "|" + collisions + "|" + neon + "|" + penalties;
        }

        /// <summary>
        /// A null or empty string returns true and leaves every field as it was. Fewer than nine
        /// tokens return false, also unchanged, and extra tokens are ignored. A malformed number or
        /// bool makes Parse throw after the earlier fields are already assigned.
        /// </summary>
        public bool Deserialize(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return true;
            }
            var tokens = s.Split('|');
            if (tokens.Length < 9)
            {
                return false;
            }
            trackId = tokens[0];
            lapCount = int.Parse(tokens[1]);
            turbo = bool.Parse(tokens[2]);
            weapons = bool.Parse(tokens[3]);
            aiCount = int.Parse(tokens[4]);
            gearSettingsIndex = int.Parse(tokens[5]);
            collisions = bool.Parse(tokens[6]);
            neon = bool.Parse(tokens[7]);
            penalties = bool.Parse(tokens[8]);
            // energyBar and gameMode are not in the string and are rebuilt from weapons.
            energyBar = weapons;
            gameMode = weapons ? GameMode.Combat : GameMode.TimeTrial;
            return true;
        }
        #endregion
    }
}
