/*
 * Keeps a player's persistent profile: name, race history and credits, achievements, favourite and
 * rated tracks, purchases, liveries and time-trial checkpoints. Changes only set a save flag
 * through Save. SaveNow then serializes the profile to JSON and compresses it to Base64 in a
 * scheduled job, and SaveNowAwait writes the result to a local backup file and to Unity Cloud
 * Save, clearing the flag only after the cloud write succeeds. LoadFromCloud reverses this,
 * reading the cloud key, or the local file when offline or on a cloud error, and hands the
 * profile, possibly null, to a callback.
 */
using System.Collections.Generic;
using System;
using Meltetor.VR;
using System.IO;
using Meltetor;
using Newtonsoft.Json;
using UnityEngine;
using DG.Tweening;
using Unity.Services.CloudSave;
using Unity.Services.CloudSave.Models;

namespace VRacer.DataModel
{
    [Serializable]
    public class UserProfile
    {
        private string _userId;
        public string name = "noname";

        public string headset;
        public string countryCode;
        public string language;
        public long saveDate;
        public int profileLobbyIndex;

        /// <summary>
        /// Not written to JSON. It reads name until an id is assigned, so an empty _userId makes
        /// name act as the id.
        /// </summary>
        [JsonIgnore]
        public string userId
        {
            get
            {
                return string.IsNullOrEmpty(_userId) ? name : _userId;
            }
            set
            {
                _userId = value;
            }
        }

        /// <summary>
        /// -1 for a profile built by the default constructor; LoadFromCloud gives a freshly created
        /// profile version 1.
        /// </summary>
        public int version = -1;

        public ProfileHistory raceHistory = new ProfileHistory();

        public ProfileAchievements allTimeAchievements = new ProfileAchievements();

        public ProfileAchievements lastSessionAchievements = new ProfileAchievements();

        public int remainingCustomSkins = 1;

        public List<string> favoriteTracks = new();

        /// <summary>
        /// Left out of serialization and rebuilt on demand by Stats.
        /// </summary>
        [NonSerialized]
        private ProfileStats _stats;

        /// <summary>
        /// Pairs of track id and stars, at most one per track as long as only Rate adds to it.
        /// Tuples are immutable, so Rate swaps in a new pair rather than editing one.
        /// </summary>
        public List<Tuple<string, int>> trackRating = new();

        public int unlockedChampionship;

        public List<CareerHistoryEntry> careerHistory = new();

        public List<TimeTrialCheckPointHistory> checkPointHistory = new();

        public List<int> purchased = new();

        public List<int> grantedSkins = new();

        public List<Livery.CompressedLivery> cloudGrantedSkins = new();

        public List<IAPId> iapPurchased = new();

        public List<string> userLiveries = new();

        /// <summary>
        /// Amount still being counted down by the purchase tween; CreditsDisplay adds it to the
        /// real balance.
        /// </summary>
        private int creditsCountDown;

        /// <summary>
        /// Dirty flag: set by Save, checked by SaveNow and cleared only after a successful cloud
        /// save.
        /// </summary>
        private bool _shouldSave;

        private const string KEY_PROFILE = "profile";

        /// <summary>
        /// Replaces forward slash, backslash and pipe with an underscore, so "a/b|c" becomes
        /// "a_b_c".
        /// </summary>
        public void SetName(string n)
        {
            char[] chars = new char[] {'/','\\', '|'};
            name = n;
            foreach (var character in chars)
            {
                name = name.Replace(character, '_');
            }
        }

        /// <summary>
        /// Keeps only lowercase ASCII letters of the lowered name: "Jo-e 9" gives "joe".
        /// </summary>
        [JsonIgnore]
        public string CleanedName
        {
            get
            {
                string lower = name.ToLower();
                string clean = "";
                for (int i = 0; i < name.Length; i++)
                {
                    char ch = lower[i];
                    if (ch >= 'a' && ch <= 'z')
                    {
                        clean += ch;
                    }
                }
                return clean;
            }
        }

        /// <summary>
        /// Built on first access from the raceHistory held at that moment and reused afterwards.
        /// </summary>
        [JsonIgnore]
        public ProfileStats Stats
        {
            get
            {
                if (_stats == null)
                {
                    _stats = new ProfileStats(raceHistory);
                }
                return _stats;
            }
        }

        /// <summary>
        /// A fresh merge of all-time and last-session achievements; neither stored object is
        /// changed.
        /// </summary>
        [JsonIgnore]
        public ProfileAchievements AchievementsToDisplay
        {
            get
            {
                return new ProfileAchievements(allTimeAchievements, lastSessionAchievements);
            }
        }

        /// <summary>
        /// Folds the current session into the all-time totals, starts an empty session and marks
        /// the profile for saving.
        /// </summary>
        public void AggregateStats()
        {
            lastSessionAchievements.LogStats();
            allTimeAchievements = new ProfileAchievements(allTimeAchievements, lastSessionAchievements);
            lastSessionAchievements = new ProfileAchievements();
            Save();
        }

        public event Action OnModified;

        public bool IsFavorite(string trackId)
        {
            return favoriteTracks.Contains(trackId);
        }

        /// <summary>
        /// Adding keeps the list free of duplicates; removing an id that is not there does nothing.
        /// </summary>
        public void SetFavorite(string trackId, bool state)
        {
            if (state)
            {
                if (!favoriteTracks.Contains(trackId))
                {
                    favoriteTracks.Add(trackId);
                }
            }
            else
            {
                favoriteTracks.Remove(trackId);
            }
        }

        public int GetRating(string trackId)
        {
            for (int i = 0; i < trackRating.Count; i++)
            {
                if (trackRating[i].Item1 == trackId)
                {
                    return trackRating[i].Item2;
                }
            }
            // no rating yet, new entry
            return 0;
        }

        /// <summary>
        /// Returns new rating
        /// </summary>
        public int Rate(string trackId, int starCount)
        {
            // Returns the change in stars: re-rating a track from 3 to 5 returns 2, and a first
            // rating of 4 returns 4.
            for (int i = 0; i < trackRating.Count; i++)
            {
                if (trackRating[i].Item1 == trackId)
                {
                    int old = trackRating[i].Item2;
                    trackRating[i] = new Tuple<string, int>(trackId, starCount);
                    Save();
                    return starCount - old;
                }
            }
            trackRating.Add(new Tuple<string, int>(trackId, starCount));
            Save();
            return starCount;
        }

        /// <summary>
        /// Adds to both the lifetime total and the spendable balance.
        /// </summary>
        public void EarnCredits(int c)
        {
            raceHistory.allTimeCredits += c;
            raceHistory.credits += c;
            Save();
        }

        /// <summary>
        /// Fails without changes when credits are short. On success creditsCountDown starts at the
        /// cost and DOTween runs it to 0 over one second, so CreditsDisplay starts at the old
        /// balance: with 1500 credits and a 600 item it shows 1500 and falls to 900.
        /// </summary>
        public bool Purchase(StoreItem item)
        {
            if (raceHistory.credits >= item.cost)
            {
                purchased.Add(item.id);
                raceHistory.credits -= item.cost;
                Save();
                creditsCountDown = item.cost;
                DOTween.To(() => creditsCountDown, x => creditsCountDown = x, 0, 1f);
                JMonoSingleton<AnalyticsManager>.Instance.Log("buyItem");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like Purchase but records no item id.
        /// </summary>
        public bool PurchaseLivery(int cost)
        {
            if (raceHistory.credits >= cost)
            {
                raceHistory.credits -= cost;
                Save();
                creditsCountDown = cost;
                DOTween.To(() => creditsCountDown, x => creditsCountDown = x, 0, 1f);
                JMonoSingleton<AnalyticsManager>.Instance.Log("buyLivery");
                return true;
            }
            return false;
        }

        /// <summary>
        /// In arcade mode every item counts as purchased.
        /// </summary>
        public bool HasBeenPurchased(int storeItemId)
        {
            return JMonoSingleton<ArcadeManager>.Instance.IsArcade || purchased.Contains(storeItemId);
        }

        /// <summary>
        /// For "coin smash" credits effect
        /// </summary>
        [JsonIgnore]
        public int CreditsDisplay
        {
            get => raceHistory.credits + creditsCountDown;
        }

        /// <summary>
        /// FreeForAll races are neither recorded nor counted toward session achievements.
        /// </summary>
        public void AddToHistory(RaceEntry entry, ScoreDetails details)
        {
            if (entry.mode == GameMode.FreeForAll)
            {
                return;
            }
            raceHistory.entries.Add(entry);
            lastSessionAchievements.perfectLaps += details.perfectLaps;
            lastSessionAchievements.hits += details.hits;
            lastSessionAchievements.kills += details.kills;
            Save();
        }

        /// <summary>
        /// Because the method is async void, callers learn the outcome only through callback.
        /// Offline it reads only the local file and may pass null. Online, a missing key or an
        /// undecodable cloud profile gives a fresh profile with version 1, while a thrown error
        /// switches to the local file. Every non-null result takes its name from mgr.NickName.
        /// </summary>
        public static async void LoadFromCloud(IProfileManager mgr, Action<UserProfile> callback)
        {
            UserProfile profile = null;
            if (JMonoSingleton<ServerManager>.Instance.NoInternet)
            {
                if (File.Exists(LocalProfile))
                {
                    try
                    {
                        profile = Decrypted(File.ReadAllText(LocalProfile));
                        profile.SetName(mgr.NickName);
                    }
                    catch
                    {
                    }
                }
                callback?.Invoke(profile);
                return;
            }
            bool success = false;
            var playerData = CloudSaveService.Instance.Data.Player;
            // A Cloud Save failure falls back to the local file, as when offline.
            try
            {
                var result = await playerData.LoadAsync(new HashSet<string> { KEY_PROFILE });
                if (result.TryGetValue(KEY_PROFILE, out var user))
                {
                    profile = Decrypted(user.Value.GetAsString());
                    if (profile != null)
                    {
                        JLogBase.Log("Profile loaded from server", typeof(UserProfile));
                        success = true;
                    }
                    else
                    {
                        JLogBase.LogError("Error decrypting server profile", typeof(UserProfile));
                    }
                }
            }
            catch (Exception e)
            {
                JLogBase.LogError("Couldn't load server profile: " + e.Message, typeof(UserProfile));
                LocalLoad(LocalProfile, out profile);
                if (profile != null)
                {
                    profile.SetName(mgr.NickName);
                }
                callback?.Invoke(profile);
                return;
            }
            if (!success)
            {
                profile = new UserProfile { version = 1 };
            }
            profile.SetName(mgr.NickName);
            callback?.Invoke(profile);
        }

        /// <summary>
        /// Only marks the profile dirty; nothing is written until SaveNow runs, which
        /// forceSaveToServer triggers at once.
        /// </summary>
        public void Save(bool forceSaveToServer = false)
        {
            _shouldSave = true;
            if (forceSaveToServer)
                SaveNow();
        }
        
        /// <summary>
        /// headset is refreshed on every call, even when there is nothing to save. saveDate is set
        /// in Unix seconds (UTC) before the job is built, so it goes into the saved data.
        /// </summary>
        public void SaveNow()
        {
            if (JServices.Exists<IVRRendering>())
            {
                headset = JServices.Get<IVRRendering>().Headset;
            }
            if (!_shouldSave)
            {
                return;
            }
            saveDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Encrypted((data) => SaveNowAwait(data));
        }
        
        /// <summary>
        /// Offline it returns before writing anything, local file included, and the dirty flag
        /// stays set. Online the local backup is written first and then Cloud Save; a failed cloud
        /// write is swallowed and leaves the flag set, so the next SaveNow tries again.
        /// </summary>
        public async void SaveNowAwait(string data)
        {
            if (JMonoSingleton<ServerManager>.Instance.NoInternet)
            {
                return;
            }
            JLogBase.Log("Saving profile to server", typeof(UserProfile));
            LocalSave(data);

            var playerData = new Dictionary<string, object> { { KEY_PROFILE, data } };

            try
            {
                await CloudSaveService.Instance.Data.Player.SaveAsync(playerData);
                _shouldSave = false;
            }
            catch
            {
            }
            Debug.Log("Profile saved to server");
        }

        /// <summary>
        /// profile stays null when the file is missing or cannot be decoded; errors are logged, not
        /// thrown.
        /// </summary>
        public static void LocalLoad(string path, out UserProfile profile)
        {
            profile = null;
            if (File.Exists(path))
            {
                try
                {
                    profile = Decrypted(File.ReadAllText(path));
                    JLogBase.Log("xp=" + profile.raceHistory.xp, typeof(UserProfile));
                }
                catch
                {
                    JLogBase.LogError("Couldn't deserialize profile", typeof(UserProfile));
                }
            }
        }

        /// <summary>
        /// Returns false is failed
        /// </summary>
        private bool LocalSave(string data)
        {
            // Writes the encoded profile to the backup path and, once the player has any XP, also
            // hands it to the save-point service.
            try
            {
                File.WriteAllText(LocalProfile, data);
                if (raceHistory.xp > 0) JServices.Get<ISavePointManager>().Save(data);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("Failed saving local profile: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Encodes a profile in two phases. The constructor calls Encrypt on raceHistory and
        /// serializes the profile to JSON when the job is created, Run compresses that JSON to
        /// Base64, and Complete passes the Base64 to the callback. Changes made after construction
        /// are not in the output.
        /// </summary>
        public class SaveJob : JobBase, IJob
        {
            private string _zipped;
            private string _json;
            private Action<string> _callback;

            public SaveJob(UserProfile profile, System.Action<string> callback)
            {
                _callback = callback;
                profile.raceHistory.Encrypt();
                _json = JsonConvert.SerializeObject(profile);
            }
            public void Complete()
            {
                _callback(_zipped);
            }
            public void Run()
            {
                _zipped = Zipper.CompressStringToBase64(_json);
            }
        }

        public void Encrypted(Action<string> callback)
        {
            JobManager.Schedule(new SaveJob(this, callback));
        }

        // if this fails, it must just stop, otherwise will crash everything
        public static UserProfile Decrypted(string data)
        {
            // Reverses SaveJob: Base64 decompression, JSON deserialization, then
            // raceHistory.Decrypt. Any failure is logged and returns null.
            try
            {
                var ret = JsonConvert.DeserializeObject<UserProfile>(Zipper.DecompressStringFromBase64(data));
                ret.raceHistory.Decrypt();
                return ret;
            }
            catch (Exception)
            {
                JLogBase.LogError("Couldn't read profile data", typeof(UserProfile));
                return null;
            }
        }

        // returns null when there is no history for this challenge
        public List<float> LoadCheckPoints(string challengeId)
        {
            // Returns the stored list itself for the first matching challenge.
            foreach (TimeTrialCheckPointHistory time in checkPointHistory)
            {
                if (time.challengeId == challengeId)
                {
                    return time.checkpoints;
                }
            }
            return null;
        }

        // checkpoints are only overwritten when they improved
        public void SaveCheckPoints(string challengeId, List<float> values)
        {
            Debug.LogError("TODO: filter out anything that is not time trial based");
            // Does nothing outside time trial. A known challenge's checkpoints are replaced only
            // when Improved accepts the new values, and an unknown challenge is added as given.
            if (Globals.IsTimeTrial)
            {
                foreach (TimeTrialCheckPointHistory check in checkPointHistory)
                {
                    // we found the challenge already in the history
                    if (check.challengeId == challengeId)
                    {
                        if (check.Improved(values))
                            check.checkpoints = values;
                        return;
                    }
                }
                //we never found this challenge, add it
                checkPointHistory.Add(new TimeTrialCheckPointHistory(challengeId, values));
            }
        }

        /// <summary>
        /// Drops cloud-granted liveries whose Decompressed throws. It works on the list it was
        /// given, so the profile's own list shrinks.
        /// </summary>
        public class VerifyJob : JobBase, IJob
        {
            List<Livery.CompressedLivery> _list;
            private Action _callback;

            public VerifyJob(List<Livery.CompressedLivery> cloudGrantedSkins, Action callback)
            {
                _callback = callback;
                _list = cloudGrantedSkins;
            }

            public void Complete()
            {
                _callback?.Invoke();
            }

            public void Run()
            {
                for (int i = 0; i < _list.Count; i++)
                {
                    try
                    {
                        var s = _list[i].Decompressed;
                    }
                    catch
                    {
                        // they saved compressed data that's bad, this can
                        // sometimes happen with base64 encoding inside compression
                        // if the number is a special character, so remove it
                        _list.RemoveAt(i);
                        // Stepping back after RemoveAt makes the next pass check the entry that
                        // shifted into slot i.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Matches by livery id only.
        /// </summary>
        public bool CloudGrantedExists(int id)
        {
            foreach (Livery.CompressedLivery livery in cloudGrantedSkins)
            {
                if (livery.id == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Backup file inside Unity's persistent data folder, used by both the loaders and
        /// LocalSave.
        /// </summary>
        private static string LocalProfile => Application.persistentDataPath + "/tmp.bck";

        /// <summary>
        /// Scheduled with no callback, so nothing is notified when pruning ends.
        /// </summary>
        public void VerifyGranted()
        {
            JobManager.Schedule(new VerifyJob(cloudGrantedSkins, null));
        }

        /// <summary>
        /// Resets progress, purchases, custom liveries and achievements, and also clears the local
        /// settings. Favourites, ratings, checkpoints and granted skins are kept. XP restarts at
        /// 10, or at 0 when all is true.
        /// </summary>
        public void Clear(bool all = false)
        {
            remainingCustomSkins = 1;
            userLiveries.Clear();
            unlockedChampionship = 0;
            allTimeAchievements = new ProfileAchievements();
            lastSessionAchievements = new ProfileAchievements();
            raceHistory = new ProfileHistory();
            careerHistory.Clear();
            raceHistory.xp = all ? 0 : 10;
            purchased.Clear();
            JMonoSingleton<LocalSettingsManager>.Instance.Settings.Clear();
        }

        /// <summary>
        /// Writes the name, entry count, credits, XP and purchased ids to the Unity log.
        /// </summary>
        public void Log()
        {
            string summary = "Profile for " + name + ":\n";
            summary += raceHistory.entries.Count + " entries, credits=" + raceHistory.credits + " xp=" + raceHistory.xp + "\npurchased=";
            foreach (int p in purchased)
            {
                summary += p + ",";
            }
            Debug.Log(summary);
        }
    }
}
