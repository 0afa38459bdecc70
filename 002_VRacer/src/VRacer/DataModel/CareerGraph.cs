/*
 * Defines a career championship as a graph asset of race nodes and works out the player's progress
 * from the profile's shared history list. Each node's result is stored as an entry whose id packs
 * the career uid and the node uid. Medal, score and trophy queries scan that list through
 * CareerNode.AchievedMedal, where a medal is 2 for gold, 1 for silver, 0 for bronze and -1 for
 * none. After a race, UpdateChallengeAfterRace keeps the better result and calls RefreshStatus,
 * which follows the links from the first node to set each node's Unlocked flag. Score thresholds
 * on the asset turn the summed medals into a trophy and decide whether the next championship
 * opens.
 */
using System.Collections.Generic;
using UnityEngine;
using VRacer.UI.View;

namespace VRacer.DataModel
{
    [CreateAssetMenu(fileName = "CareerGraph", menuName = "VRacer/CareerGraph", order = 1)]
    public class CareerGraph : ScriptableObject
    {
        /// <summary>
        /// Career id; it forms the thousands part of every history id this graph reads or writes,
        /// see GetHistoryId.
        /// </summary>
        [SerializeField] public int uid;
        [SerializeField] public string displayName;
        [SerializeField] public string desc;
        
        /// <summary>
        /// The first node is the entry point RefreshStatus starts unlocking from; links between
        /// nodes refer to node uids, not list positions.
        /// </summary>
        [SerializeField] public List<CareerNode> nodes = new List<CareerNode>();
        
        [SerializeField] public List<Meltetor.IAPId> requiredIAP = new List<Meltetor.IAPId>();

        [SerializeField] public bool replayable = true;
        [TooltipAttribute("Total count of medals needed to unlock next championship")]

        [SerializeField] public int scoreToUnlockNextChampionship = 10;
        
        [SerializeField] public bool comingSoon;

        [SerializeField] public bool free;
        
        [TooltipAttribute("1 gold medal=3 points, 1 silver=2, 1 bronze=1, score is total of medals achieved")]
        [SerializeField] public int scoreForGold;

        [TooltipAttribute("1 gold medal=3 points, 1 silver=2, 1 bronze=1, score is total of medals achieved")]
        [SerializeField] public int scoreForSilver;

        [TooltipAttribute("1 gold medal=3 points, 1 silver=2, 1 bronze=1, score is total of medals achieved")]
        [SerializeField] public int scoreForBronze;
        
        [SerializeField] public Texture2D badge;
        [SerializeField] public Texture2D image;
        [SerializeField] public Texture2D cupImage;
        [SerializeField] public Transform cupPrefab;
        
        // 2D offset to better center the star/cup graphics
        [SerializeField] public Vector2 displayOffset;

        [SerializeField] public int saveHelper;

        /// <summary>
        /// Returns the profile's single history list, which every career shares; entries are told
        /// apart only by their packed id, so queries must filter by this graph's uid.
        /// </summary>
        public List<CareerHistoryEntry> History
        {
            get
            {
                return Globals.Profile.careerHistory;
            }
        }

        public List<CareerHistoryEntry> FilteredHistory { get { return null; } }
        
        /// <summary>
        /// True if score is above unlock level, or the main branch of championship has been completed.
        /// </summary>
        public bool ChampionShipUnlockNext
        {
            get
            {
                // Example: with the default threshold of 10, three golds and one bronze give
                // 3+3+3+1 = 10, which is enough.
                if (CurrentScore >= scoreToUnlockNextChampionship)
                    return true;

                // Below the threshold, finishing the final cup or the unlock manager's every-track
                // override still opens the next championship.
                return ChampionShipMainBranchFinished || JMonoSingleton<UnlockManager>.Instance.UnlockEveryTrack;
            }
        }

        public bool ChampionShipMainBranchFinished {
            get
            {
                // A Complete cup is a node with no outgoing links; any medal on such a node counts
                // as the main branch finished.
                foreach (var hist in nodes)
                {
                    if (hist.Cup == CareerNode.CupType.Complete &&hist.AchievedMedal(this) != -1)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// type uses the medal scale (2 gold down to 0 bronze); passing -1 counts nodes with no
        /// medal, including nodes never raced.
        /// </summary>
        public int MedalCount(int type)
        {
            int count = 0;
            foreach (var hist in nodes)
            {
                if (type == hist.AchievedMedal(this))
                    count++;
            }
            return count;
        }

        public bool UnlockedByCareer(int trackId)
        {
            foreach (var hist in nodes)
            {
                // A track is opened through the career only by a medal on a node using it, not by
                // merely having raced it.
                if (hist.trackId == trackId && hist.AchievedMedal(this)>=0)
                    return true;
            }
            return false;
        }

        public int CurrentScore
        {
            get
            {
               int count = 0;
                foreach (var hist in nodes)
                {
                    // Adds medal+1 per node, so gold 3, silver 2, bronze 1 and none 0, matching
                    // MaxScore's three points per node.
                    count +=  hist.AchievedMedal(this)+1;
                }
                return count;
            }
        }

        public int MaxScore
        {
            get
            {
                return nodes.Count * 3;
            }
        }

        public int AchievedTrophy
        {
            get
            {
                int score = CurrentScore;
                // Thresholds are checked from gold down: with gold 20, silver 12 and bronze 6, a
                // score of 14 returns 1 (silver); below bronze gives -1.
                if (score >= scoreForGold)
                    return 2;
                if (score >= scoreForSilver)
                    return 1;
                if (score >= scoreForBronze)
                    return 0;

                return -1;
            }
        }

        public int AchievedBranchStarCount
        {
            get
            {
                int count = 0;
                foreach (var entry in nodes)
                {
                    // A SubBranch node links only to itself, so a medal on it is counted as a star
                    // without unlocking anything new.
                    if (entry.Cup == CareerNode.CupType.SubBranch && entry.AchievedMedal(this) >= 0)
                        count++;
                }
                return count;
            }
        }

        public int TrophyTargetScore(int i)
        {
            // 0 is bronze, 1 is silver and any other value is gold, matching the values
            // AchievedTrophy returns.
            if (i == 0)
                return scoreForBronze;
            if (i == 1)
                return scoreForSilver;
            return scoreForGold;
        }

        public int BranchStarCount
        {
            get
            {
                int count = 0;
                foreach (var entry in nodes)
                {
                    if (entry.Cup == CareerNode.CupType.SubBranch)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Editor context-menu action that overwrites each node's silver and bronze thresholds from
        /// its gold value and multipliers.
        /// </summary>
        [ContextMenu("AutoCompute")]
        public void AutoCompute()
        {
            foreach (var challenge in nodes)
            {
                challenge.AutoComputeScore();
                challenge.AutoComputeTime();
            }
        }

        /// <summary>
        /// Uid of the last node RefreshStatus unlocked; zero until it has run.
        /// </summary>
        public int LatestChallengeId { get { return _latestChallengeId; } }

        /// <summary>
        /// Linear search returning the first node with that uid, or null.
        /// </summary>
        public CareerNode GetNodeByID(int id)
        {
            foreach (var challenge in nodes)
            {
                if (challenge.uid == id)
                    return challenge;
            }

            return null;
        }

        /// <summary>
        /// Matches on the runtime ControlId property instead of the serialized uid.
        /// </summary>
        public CareerNode GetNodeByControlID(int id)
        {
            foreach (var challenge in nodes)
            {
                if (challenge.ControlId == id)
                    return challenge;
            }

            return null;
        }

        /// <summary>
        /// Same packing as CareerHistoryEntry.SetId: career 2 and node 15 give 2015; node uids must
        /// stay below 1000 for the id to split back apart.
        /// </summary>
        public static int GetHistoryId(int careerId, int challengeId)
        {
            return careerId * 1000 + challengeId;
        }

        private int _latestChallengeId;

        public void RefreshStatus()
        {
            // Reapplies node rules such as forced lap counts before status is worked out.
            OnValidate();

            // Debug override: every node is unlocked and the latest id is set to the last node in
            // the list; this path needs at least one node.
            if (JMonoSingleton<DebugManager>.Instance.unlockCareerEvents)
            {
                foreach (var chall in nodes) 
                    chall.Unlocked = true;
                _latestChallengeId = nodes[nodes.Count - 1].uid;
                return;
            }

            // Clears all flags first so that nodes which can no longer be reached become locked
            // again.
            foreach (var chall in nodes)
                chall.Unlocked = false;

            // This work list is also the result: the loop below reads it by index while appending
            // to it, giving a breadth-first walk from nodes[0], which is always unlocked.
            var unLocked = new List<CareerNode>();
            unLocked.Add(nodes[0]);

            for (int i = 0; i < unLocked.Count; i++)
            {
                var node = unLocked[i];
                var fullId = GetHistoryId(uid, node.uid);

                // A node passes its unlock on only when one of its history entries earns a medal;
                // for example, a bronze on the first node with links 3 and 4 appends nodes 3 and
                // 4, and they are examined in turn.
                foreach (var history in History)
                {
                    if (history.id != fullId)
                        continue;

                    var medal = node.AchievedMedalForSingleEntry(this, history);
                    if(medal < 0)
                        continue;

                    foreach (var c in node.linksTo)
                    {
                        var unlock = GetNodeByID(c);
                        // The Contains check prevents duplicates and lets cycles end, including a
                        // SubBranch node's link to itself.
                        if(!unLocked.Contains(unlock))
                            unLocked.Add(unlock);
                    }
                }
            }

            // The latest id ends as the last node found in discovery order, not the highest uid.
            foreach (var chall in unLocked)
            {
                chall.Unlocked = true;
                _latestChallengeId = chall.uid;
            }
        }

        /// <summary>
        /// Debug tool that writes a fake result for the challenge currently selected in
        /// UICoreController; type uses the medal scale, and -1 deletes the entry. It edits History
        /// directly and calls neither RefreshStatus nor Save.
        /// </summary>
        public void ForceMedalOnEventForDebug(int type)
        {
            var challengIndex = JMonoSingleton<UICoreController>.Instance.CurrentCareer.GetNodeByID(JMonoSingleton<UICoreController>.Instance.challengeId.Value);
            var history = new CareerHistoryEntry();
            // Temporary entry used only to compute the packed id for the lookup.
            history.SetId(JMonoSingleton<UICoreController>.Instance.CurrentCareer.uid, challengIndex.uid);
            var previous = GetPreviousHistory(history.id);

            if (type == -1)
            {
                if(previous != null)
                    History.Remove(previous);
                return;
            }

            if (previous == null)
            {
                previous = new CareerHistoryEntry();
                previous.SetId(JMonoSingleton<UICoreController>.Instance.CurrentCareer.uid, challengIndex.uid);
                History.Add(previous);
                // Forcing a medal on the final cup also records this career's index in the
                // settings list as the profile's career badge.
                if (challengIndex.Cup == CareerNode.CupType.Complete)
                    Globals.Profile.raceHistory.careerBadge =
                        Globals.Settings.CareerToUse.IndexOf(JMonoSingleton<UICoreController>.Instance.CurrentCareer);
            }

            // ChallengeGoals is ordered gold, silver, bronze, so 2-type picks the goal for the
            // requested medal; one unit under a time goal or one over a score goal meets it.
            // Example: type 1 with goals {100000, 104000, 110000} stores time 103999 and rank 2.
            if(challengIndex.IsTimeScore)
                previous.time = challengIndex.ChallengeGoals[2-type]-1;
            else
                previous.score= challengIndex.ChallengeGoals[2-type] + 1;
            previous.rank = 3 - type;
        }

        /// <summary>
        /// Returns the first entry with the packed id, or null.
        /// </summary>
        public CareerHistoryEntry GetPreviousHistory(int fullId)
        {
            foreach (var entry in History)
            {
                if (entry.id == fullId)
                    return entry;
            }
            return null;
        }

        public void UpdateChallengeAfterRace(CareerHistoryEntry newHistory)
        {
            // Recovers the node uid from the packed id; the career part is not checked, so the
            // entry has to belong to this graph.
            var reconstructedOriginalId = newHistory.id % 1000;
            var nodeFromHistory = GetNodeByID(reconstructedOriginalId);

            foreach (var entry in History)
            {
                // An existing entry is overwritten in place only by a better result: lower time
                // for Challenge, better rank (higher score breaks a tie) for Combat and
                // Eliminator, higher score for MineAttack; other modes keep the old entry.
                if (entry.id == newHistory.id)
                {
                    switch (nodeFromHistory.type)
                    {
                        case GameMode.Challenge:
                        {
                            if (newHistory.time < entry.time)
                                newHistory.CopyTo(entry);
                            break;
                        }
                        case GameMode.Combat:
                        case GameMode.Eliminator:
                        {
                            if (newHistory.rank < entry.rank || (newHistory.rank == entry.rank && newHistory.score > entry.score))
                                newHistory.CopyTo(entry);
                            break;
                        }
                        case GameMode.MineAttack:
                        {
                            if (newHistory.score > entry.score)
                                newHistory.CopyTo(entry);
                            break;
                        }
                    }

                    // Status is refreshed even when the old result was kept.
                    RefreshStatus();

                    return;
                }
            }
            
            // First result for this node: the entry object itself is stored, so later changes to
            // newHistory change the record. The profile is saved only on this branch.
            History.Add(newHistory);
            Globals.Profile.Save();

            RefreshStatus();
        }

        /// <summary>
        /// Editor check that logs an error unless exactly one node has no outgoing links.
        /// </summary>
        [ContextMenu("ValidateCups")]
        public void ValidateCups()
        {
            int completeCount = 0;
            foreach (var ev in nodes)
            {
                if (ev.Cup == CareerNode.CupType.Complete)
                    completeCount++;
            }
            if (completeCount != 1)
            {
                Debug.LogError("Career must have one and only one 'complete' cup on this career, please create one. A 'complete' cup has no out links. A 'subBranch' cup only links to itself");
            }
        }

        /// <summary>
        /// Unity calls this when the asset changes in the inspector; RefreshStatus also calls it
        /// directly.
        /// </summary>
        void OnValidate()
        {
            foreach (var ev in nodes)
            {
                ev.Validate();
            }
        }
    }
    
}
