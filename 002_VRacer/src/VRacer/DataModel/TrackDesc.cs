/*
 * Holds a track's catalogue data: identity, scene, map location, lock state, difficulty and
 * comfort ratings, and gold, silver and bronze goals for a timed mode and for a neon score mode.
 * Silver and bronze goals can be derived from the gold value with the multiplier arrays, either by
 * the AutoCompute methods or lazily in GetChallengeGoals when silver is zero. Thumbnails are
 * loaded from Resources on demand and cached per instance, and a shared default image is used when
 * the track's own image is missing.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace VRacer.DataModel
{
    [Serializable]
    public class TrackDesc
    {
        /// <summary>
        /// The star is replaced by a file name, so thumbnail coast on a reversed track loads
        /// TrackThumbnails/coast_reverse.
        /// </summary>
        private const string imgPath = "TrackThumbnails/*";
        
        public string name;
        public string id;
        public string category;
        public Meltetor.IAPId iap;
        public string scene;
        public string thumbnail;
        public GameObject minimap;
        public bool reverse;
        public float longitude;
        public float latitude;

        public enum State
        {
            ComingSoon, 
            Locked, 
            MaybeUnlocked,
            Unlocked,
            DevOnly
        }

        public State state;

        public enum Difficulty
        {
            Easy, Medium, Hard
        }
        public Difficulty difficulty;

        public enum Comfort
        {
            Comfortable, Moderate, Intense
        }
        public Comfort comfort;

        /// <summary>
        /// Gold time goal; silver and bronze are derived from it.
        /// </summary>
        [FormerlySerializedAs("threeStarsTime")] public int threeStarsTime = 30000;
        
        /// <summary>
        /// Zero lets RefreshState move a Locked track to Unlocked.
        /// </summary>
        [HideInInspector]
        [SerializeField] public int unlockCost = 0;
        
        /// <summary>
        /// Indexed gold, silver, bronze; time goals grow because slower is worse, while the neon
        /// multipliers below shrink the score goals.
        /// </summary>
        [SerializeField] public float[] _medalTimeMultiplier = new float[]{1f, 1.04f, 1.1f};
        
        [SerializeField] public float[] _medalNeonMultiplier = new float[]{1f,0.9f,0.75f};
        
        [SerializeField] public int silverTime;
        [SerializeField] public int bronzeTime;
        [SerializeField] public int neonGoldScore = 10000;
        [SerializeField] public int neonSilverScore;
        [SerializeField] public int neonBronzeScore;
        
        public void AutoComputeTime()
        {
            // With the default 30000 gold time this gives silver 31200 and bronze 33000.
            silverTime = Mathf.RoundToInt(threeStarsTime * _medalTimeMultiplier[1]);
            bronzeTime = Mathf.RoundToInt(threeStarsTime * _medalTimeMultiplier[2]);
        }

        public string Scene
        {
            get
            {
                return Globals.ScenePath(scene);
            }
        }

        public void AutoComputeNeonTime()
        {
            // With the default 10000 gold score this gives silver 9000 and bronze 7500.
            neonSilverScore = Mathf.RoundToInt(neonGoldScore * _medalNeonMultiplier[1]);
            neonBronzeScore = Mathf.RoundToInt(neonGoldScore * _medalNeonMultiplier[2]);
        }

        public int[] GetChallengeGoals(bool timeTrial)
        {
            if (timeTrial)
            {
                // A zero silver time makes this recompute both silver and bronze, overwriting any
                // bronze value set by hand; the fields keep the result.
                if (silverTime == 0)
                {
                    silverTime = Mathf.RoundToInt(threeStarsTime * _medalTimeMultiplier[1]);
                    bronzeTime = Mathf.RoundToInt(threeStarsTime * _medalTimeMultiplier[2]);
                }
                // Ordered gold, silver, bronze.
                return new int[]{threeStarsTime, silverTime, bronzeTime};
            }

            if (neonSilverScore == 0)
            {
                neonSilverScore = Mathf.RoundToInt(neonGoldScore * _medalNeonMultiplier[1]);
                neonBronzeScore = Mathf.RoundToInt(neonGoldScore * _medalNeonMultiplier[2]);
            }

            return new int[]{neonGoldScore, neonSilverScore, neonBronzeScore};
        }

        public void RefreshState()
        {
            // Only Locked changes; other states, or a nonzero cost, are left as they are.
            if(state == State.Locked && unlockCost == 0)
                state = State.Unlocked;
        }

        /// <summary>
        /// Per-instance caches; the normal and neon thumbnails are loaded independently.
        /// </summary>
        private Texture2D _thumbnail;
        private Texture2D _thumbnailNeon;

        public Texture2D LoadThumbnail(bool neon = false)
        {
            if (_thumbnail == null && !neon)
            {
                // Tries the track's own name, with _reverse appended for reversed tracks, then
                // falls back to default_track.
                _thumbnail = Resources.Load(imgPath.Replace("*", thumbnail+(reverse ? "_reverse":"")
                ), typeof(Texture2D)) as Texture2D;
                if (_thumbnail == null)
                {
                    _thumbnail = Resources.Load(imgPath.Replace("*", "default_track"),
                        typeof(Texture2D)) as Texture2D;
                }
            }
            if (_thumbnailNeon == null & neon)
            {
                // The neon variant puts _neon before the reverse suffix, as in coast_neon_reverse.
                _thumbnailNeon = Resources.Load(imgPath.Replace("*", thumbnail + "_neon" + (reverse ? "_reverse" : "")
                ), typeof(Texture2D)) as Texture2D;
                if (_thumbnailNeon == null)
                {
                    _thumbnailNeon = Resources.Load(imgPath.Replace("*", "default_track"),
                        typeof(Texture2D)) as Texture2D;
                }
            }

            if (neon)
            {
                return _thumbnailNeon;
            }

            return _thumbnail;
        }
        
        /// <summary>
        /// Cached thumbnails are not copied; the clone loads its own when first asked.
        /// </summary>
        public TrackDesc Clone()
        {
            // Copies every public field, but the two multiplier arrays are shared by reference
            // with the original, so changing an element in one changes both.
            return new TrackDesc()
            {
                id =id,
                name = name,
                scene = scene,
                difficulty = difficulty,
                comfort = comfort,
                category = category,
                reverse = reverse,
                state = state,
                unlockCost = unlockCost,
                threeStarsTime = threeStarsTime,
                _medalTimeMultiplier = _medalTimeMultiplier,
                _medalNeonMultiplier = _medalNeonMultiplier,
                silverTime = silverTime,
                bronzeTime = bronzeTime,
                neonGoldScore = neonGoldScore,
                neonSilverScore = neonSilverScore,
                neonBronzeScore = neonBronzeScore,
                thumbnail = thumbnail,
                minimap = minimap,
                latitude = latitude,
                longitude = longitude,
                iap = iap
                
            };
        }
    }
    
    
    

}
