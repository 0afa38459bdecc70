/*
 * Holds the explosion prefabs for each weapon and builds the lookup used at runtime. CreatePools
 * fills one pool per distinct prefab. It maps an integer key, built by Code from weapon, target
 * kind, detail level and style, to the prefab. Get rebuilds that key from the current resolution
 * setting and neon style and takes an instance from the matching pool. It returns null when no
 * entry exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "PickupTypeData", menuName = "VRacer/ExplosionData", order = 1)]
public class ExplosionData : ScriptableObject {
    [Serializable]
    public class ExplosionType {
        public List<Pickup> weapons;
        public bool neon;
        public GameObject walls;
        public GameObject bike;
        public GameObject player;
        public SceneDetails.Level detailLevel;
        /// <summary>
        /// Neon entries rank above all non-neon ones; within a style, the detail level decides.
        /// </summary>
        public int Priority => (neon ? 10 : 0) + (int)detailLevel;
        public int poolCount = 5;
    }
    public List<ExplosionType> explosions = new List<ExplosionType>();

    public void CreatePools(Dictionary<int, GameObject> exp, Dictionary<GameObject, Pool> pools) {
        exp.Clear();
        pools.Clear();
        // going back in detailt level, and between wall and bike, put gameobject pool into a dict of pickup,neon,isBike Bool, level, with neon/hd priority.
        var list = new List<ExplosionType>();
        list.AddRange(explosions);
        // The sort is ascending, so higher-priority entries are written last and overwrite keys
        // set by lower ones.
        list.Sort((x, y) => x.Priority.CompareTo(y.Priority));
        foreach (ExplosionType item in list) {
            // Bike hits fall back to the wall effect when no bike prefab is set.
            GameObject bikeFx = item.bike != null ? item.bike : item.walls;
            if (item.walls != null && !pools.ContainsKey(item.walls))
                pools[item.walls] = new Pool(10, item.walls);
            if (item.bike != null && !pools.ContainsKey(item.bike))
                pools[item.bike] = new Pool(10, item.bike);
            if (item.player != null && !pools.ContainsKey(item.player))
                pools[item.player] = new Pool(10, item.player);
            // An entry fills its own detail level and every level above it up to 2. A low-detail
            // effect therefore also serves higher settings unless a more detailed entry overwrites
            // it.
            for (int i = 2; i >= (int)item.detailLevel; i--) {
                foreach (var weapon in item.weapons) {
                    if (item.walls != null)
                        exp[Code(weapon, false, false, i, item.neon)] = item.walls;
                    if (bikeFx != null)
                        exp[Code(weapon, true, false, i, item.neon)] = bikeFx;
                    if (item.player != null)
                        exp[Code(weapon, true, true, i, item.neon)] = item.player;
                    // A non-neon entry also fills the neon keys, as a fallback that neon entries,
                    // sorted later, replace.
                    if (!item.neon) {
                        if (item.walls != null)
                            exp[Code(weapon, false, false, i, true)] = item.walls;
                        if (bikeFx != null)
                            exp[Code(weapon, true, false, i, true)] = bikeFx;
                        if (item.player != null)
                            exp[Code(weapon, true, true, i, true)] = item.player;
                    }
                }
            }
        }
    }

    public void ClearPools(Dictionary<GameObject, Pool> pools) {
        foreach (var pool in pools.Values)
            pool.Dispose();
        pools.Clear();
    }

    private int Code(Pickup weapon, bool isBike, bool isPlayer, int level, bool neon) {
        // Each field has its own decimal place. For example, weapon value 3, bike but not player,
        // level 1 and neon give 1 + 30 + 300 + 20000 = 20331.
        return level + 10 * (isBike ? (isPlayer ? 2 : 3) : 1) + 100 * (int)weapon + 10000 * (neon ? 2 : 1);
    }

    public GameObject Get(Pickup weapon, bool isBike, bool isPlayer, Dictionary<int, GameObject> exp, Dictionary<GameObject, Pool> pools) {
        // Only levels 0 and 1 are looked up, chosen by the hires setting.
        var level = Globals.Settings.target.hires ? 1 : 0;
        var hash = Code(weapon, isBike, isPlayer, level, Globals.UseNeonStyle);
        if (exp.ContainsKey(hash))
            return pools[exp[hash]].Get();
        return null;
    }
    public GameObject GetBikeExplosion(Pool[] pools, bool player, bool neon) {
        return pools[(neon ? 2 : 0) + (player ? 1 : 0)].Get();

    }
}
