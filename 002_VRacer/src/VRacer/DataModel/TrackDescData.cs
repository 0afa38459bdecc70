/*
 * Asset that holds the list of track descriptions and answers lookups over it: by id, by category,
 * and the list of distinct categories. Each track's category is a comma-separated string. Clone
 * builds the runtime copies, filling in a default category and name, but only when every id is
 * unique.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRacer.DataModel
{
    [CreateAssetMenu(fileName = "TrackListSettingsData", menuName = "VRacer/TrackListSettingsData", order = 1)]
    public class TrackDescData : ScriptableObject
    {
        public List<TrackDesc> tracks;
        List<string> _categories;
        
        /// <summary>
        /// Editor context action that recomputes neon and regular times on every track.
        /// </summary>
        [ContextMenu("AutoComputeAll")]
        public void AutoComputeTime()
        {
            foreach (TrackDesc track in tracks)
            {
                track.AutoComputeNeonTime();
                track.AutoComputeTime();
            }
        }

        /// <summary>
        /// Linear scan that returns the first track with a matching id, or null.
        /// </summary>
        public TrackDesc GetTrackById(string id)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].id == id)
                {
                    return tracks[i];
                }
            }
            return null;
        }


        public string GetCategoryForTrack(string id)
        {
            // Returns null for an unknown id.
            if (GetTrackById(id) == null)
                return null;
            
            return GetTrackById(id).category;
        }

        public List<TrackDesc> Clone()
        {
            List<TrackDesc> clone = new List<TrackDesc>();

            // Duplicate ids give an empty list rather than a partial one.
            if (CheckForUniqueIDs())
            {
                foreach (var track in tracks)
                {
                    var t = track.Clone();
                    t.RefreshState();

                    // add default category if category is null or empty
                    if (string.IsNullOrEmpty(t.category))
                        t.category = "all";

                    // set name to scene if empty
                    if (string.IsNullOrEmpty(t.name))
                        t.name = t.scene;

                    clone.Add(t);
                }
            }
            return clone;
        }

        bool CheckForUniqueIDs()
        {
            // Compares every pair once and stops at the first duplicate, logging both scenes.
            for (int i = 0; i < tracks.Count - 1; i++)
            {
                for (int j = i + 1; j < tracks.Count; j++)
                {
                    if (tracks[i].id == tracks[j].id)
                    {
                        Debug.LogError("Two tracks have the same id: " + tracks[i].scene + " and " + tracks[j].scene);
                        return false;
                    }
                }
            }
            return true;
        }

        public List<string> GetCategories()
        {
            // The result is cached once non-empty, so later edits to tracks are not reflected.
            if ((_categories != null && _categories.Count > 0))
                return _categories;

            // 1. Set the first category of all maps as the main ones
            _categories = new List<string>();
            // Each track's first category comes first, in track order; "A, B" and "C,A" give A, C,
            // then B.
            foreach (var td in tracks)
            {
                string c = td.category.Split(',')[0];
                if (!string.IsNullOrEmpty(c.Trim()) && !_categories.Contains(c.Trim()))
                    _categories.Add(c.Trim());
            }


            // 2. Set all secondary categories
            foreach (var td in tracks)
            {
                foreach (var c in td.category.Split(','))
                {
                    if (!string.IsNullOrEmpty(c.Trim()) && !_categories.Contains(c.Trim()))
                        _categories.Add(c.Trim());
                }
            }
            return _categories;
        }

        /// <summary>
        /// Matches trimmed entries exactly; "COMING SOON" also collects tracks in the ComingSoon
        /// state, so a track that matches both ways is added twice.
        /// </summary>
        public List<TrackDesc> GetTracksPerCategory(string category)
        {
            var tracks = new List<TrackDesc>();
            foreach (var track in this.tracks)
            {
                var cats = track.category.Split(',');
                foreach (var cat in cats)
                {
                    if (cat.Trim() == category)
                    {
                        tracks.Add(track);
                    }
                }
                if (category == "COMING SOON")
                {
                    if (track.state == TrackDesc.State.ComingSoon)
                        tracks.Add(track);
                }
            }
            return tracks;
        }
    }
}
