/*
 * Acts as the registered IProfileRoom service, which dresses the profile lobby room. Each Settings
 * tier has a required rank and a flat list of materials that is spread over the target renderers.
 * The tier index comes from the saved profile at Start, and again whenever ServerManager reports a
 * loaded profile. Every tier change is saved back to the profile. Rank comes from the profile's
 * race XP through Ranking.GetRank.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VRacer.DataModel;

namespace Meltetor
{
    public class ProfileRoomController : JMonoBehaviour, IService, IProfileRoom
    {
        [Serializable]
        public class Settings
        {
            public int rank;
            public Texture2D thumbnail;
            public List<Material> materials;
        }

        /// <summary>
        /// True once the rank reaches the second tier's rank, and false while no profile is loaded;
        /// needs at least two tiers.
        /// </summary>
        public bool MultipleSkins => Globals.Profile != null ? CurrentRank >= _settings[1].rank : false;
        private int CurrentRank
        {
            get
            {
                Ranking.GetRank(Globals.Profile.raceHistory.xp, out int rank, out float p, out int rem);
                return rank;
            }
        }

        [SerializeField] private List<Renderer> _targets;
        [SerializeField] private List<Settings> _settings;
        [Header("Debug")]
        [SerializeField] private int _currentIndex;

        private void Awake()
        {
            _currentIndex = 0;
            RegisterService();
        }

        private void Start()
        {
            ServerManager.Instance.OnProfileLoaded += HandleProfileLoaded;
            _currentIndex = Globals.Profile.profileLobbyIndex;
            Refresh();
        }

        public void RegisterService()
        {
            JServices.Register<IProfileRoom>(this);
        }

        private void HandleProfileLoaded(UserProfile profile)
        {
            _currentIndex = profile.profileLobbyIndex;
            Refresh();
        }

        private void OnDestroy()
        {
            if (ServerManager.Exists)
                ServerManager.Instance.OnProfileLoaded -= HandleProfileLoaded;
            JServices.Unregister<IProfileRoom>(this);
        }

        /// <summary>
        /// True when some tier unlocks exactly at the current rank, where rank 0 never counts. As a
        /// side effect, it also moves to the highest unlocked tier.
        /// </summary>
        public bool IsRoomUpgrade()
        {
            var rank = CurrentRank;
            foreach(var s in _settings)
            {
                if (s.rank == rank && rank > 0)
                {
                    RefreshFromProfile();
                    return true;
                }
            }
            return false;
        }

        public Texture2D NewLobbyImage()
        {
            return _settings[_currentIndex].thumbnail;
        }

        [ContextMenu("NextSettings")]
        public void SelectNext()
        {
            // Wraps to 0 past the end or on a locked tier. For example, with tiers at ranks 0, 5
            // and 10 and a rank of 7, index 1 steps to 2, which is locked, so the index becomes 0.
            _currentIndex = (_currentIndex + 1) % _settings.Count;
            if (_settings[_currentIndex].rank > CurrentRank)
                _currentIndex = 0;

            Globals.Profile.profileLobbyIndex = _currentIndex;
            Globals.Profile.Save();
            Refresh();
        }

        void RefreshFromProfile()
        {
            Ranking.GetRank(Globals.Profile.raceHistory.xp, out int rank, out float p, out int rem);
            // The last tier whose rank is met wins, which is the highest tier only when tiers are
            // listed in ascending rank.
            for(var i = 0; i < _settings.Count; i++)
            {
                if (_settings[i].rank <= rank)
                {
                    _currentIndex = i;
                    Globals.Profile.profileLobbyIndex = _currentIndex;
                    Globals.Profile.Save();
                }
            }
            Refresh();
        }

        void Refresh()
        {
            var settings = _settings[_currentIndex];
            int count = 0;
            // Each renderer takes, in order, as many materials as it has slots: renderers with 2
            // and 3 slots take entries 0–1 and 2–4. The list must hold at least the total slot
            // count, or GetRange throws.
            for(int i = 0; i < _targets.Count; i++)
            {
                var matCount = _targets[i].sharedMaterials.Length;
                _targets[i].sharedMaterials = settings.materials.GetRange(count, matCount).ToArray();
                count += matCount;
            }
        }

    }
}
