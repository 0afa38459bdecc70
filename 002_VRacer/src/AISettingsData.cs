/*
 * Holds tuning values for the racing AI and the weighted tables that choose which weapon pickup
 * spawns. Difficulty-dependent values come from one entry of the difficulty list, picked by the
 * game context's difficulty index. The AI steering code reads the reactivity, elastic and sensor
 * fields directly. Pickup selection draws a weighted random entry, gives zero weight to types
 * absent from the career weapon list, and remembers each type it returns so later draws prefer
 * types not yet spawned until ClearSpawnedPickupTypes resets that memory.
 */
using System.Collections.Generic;
using UnityEngine;
using Meltetor;

[CreateAssetMenu(fileName = "AISettings", menuName = "VRacer/AISettingsData", order = 1)]
public class AISettingsData : ScriptableObject
{
    [System.Serializable]
    public class PickupProbability
    {
        public Pickup type;
        public float probability = 1;
    }

    [Header("Reactivity")]
    public float headingAdjustment = 5;
    public float speedAdjustment = 0.1f;

    [Header("Elastic to return to ideal curve")]
    public float elasticDistance = 5;
    /// <summary>
    /// X is the sideways pull factor used normally, Y the one used when the bike is near or on the
    /// track border.
    /// </summary>
    public Vector2 elasticFactor = new Vector2(0.05f, 0.1f);

    /// <summary>
    /// Lerp weight kept from the previous throttle value, so 0.95 moves throttle only 5% toward its
    /// new target per update.
    /// </summary>
    public float leaningDamp = 0.95f;

    [Header("Look Ahead on track for behaviour hint")]
    public float offsetForward = 15;

    [Header("Detect opponent in front to trigger full brake")]
    public Vector2 sensorRange = new Vector2(0.5f, 4);
    public float sensorRadius = 0.9f;

    [System.Serializable]
    public class DifficultySettings
    {
        public string type;

        [Header("General")]
        public int playerPositionOnStartGrid;
        public float playerDropSpeedTime = 0.5f;
        public float minTimeBetweenEnemyAttacks = 10;
        

        [Header("Speed")]
        [Tooltip("0 means all AI have the same speed, the larger the value, the more spread between AI speed")]
        public float disparity = 0.05f;
        [Tooltip("Distance from player at which AI will speed up/slow down, for instance -300,-50,100,300 means AI will accelerate when behind between -300m and -50m, and slow down when in front between 100m and 300m")]
        public Vector4 rangeAroundPlayer = new Vector4(-300, -50, 100, 300);
        [Tooltip("Speed adaptation, 0.2f,-0.1f means AI will speed up up to 20% and slow down up to 10%")]
        public Vector2 adaptation = new Vector2(0.2f, -0.1f);
        [Tooltip("Greater values help AI in turns. There is also a bank speedup value per track to help on particularly hard tracks for AIs, it can be found directly in scenes on Track scripts")]
        public float bankSpeedUp = 0.1f;
        public float globalSpeed = 1;

        public float aiRefillEnergyProbability;
    }

    [Tooltip("X=nearestHeading, Y=nearestWithoffsetHeading, Z=ExactHeadingForNearestWithOffset")]
    public Vector3 headingBlender;
    public List<DifficultySettings> difficulty;

    [Header("Weapon Pickups Probability")]
    public List<PickupProbability> playerFirst;
    public List<PickupProbability> playerMiddle;
    public List<PickupProbability> playerLast;

    public List<PickupProbability> aiInFront;
    public List<PickupProbability> aiBehind;

    public List<PickupProbability> multiplayer;

    public float multiplayerDropSpeedTime = 0.2f;

    public float GetDropSpeedTime()
    {
        if (Globals.GameType == GameType.MultiPlayer)
        {
            return multiplayerDropSpeedTime;
        }
        return GetDifficulty().playerDropSpeedTime;
    }

    public int GetPlayerPositionOnStartGrid()
    {
        return GetDifficulty().playerPositionOnStartGrid;
    }

    public bool IsPlayerProtectedAgainstEnemyAttacks()
    {
        return Time.time - OpponentManager.Instance.Player.bike.LastMissileHitTime < GetDifficulty().minTimeBetweenEnemyAttacks;
    }

    public DifficultySettings GetDifficulty()
    {
        // Without a GameManager the fourth entry is used, so the list needs at least four entries
        // in that case.
        return ( GameManager.Exists ) ? difficulty[Globals.GameContext.difficulty] : difficulty[3];
    }

    public Pickup SelectPickupForPlayer()
    {
        int rank = OpponentManager.Instance.Player.rankInRace;
        // Rank 1 is checked first, so a sole racer gets the leader table; only the rank equal to
        // the opponent count gets the last-place table.
        if( rank == 1 )
        {
            return SelectProbability( playerFirst );
        }
        else if( rank == OpponentManager.Instance.RaceOpponents.Count )
        {
            return SelectProbability( playerLast );
        }

        return SelectProbability( playerMiddle );
    }

    public Pickup SelectPickupAIFront()
    {
        return SelectProbability( aiInFront );
    }

    public Pickup SelectPickupAIBehind()
    {
        return SelectProbability( aiBehind );
    }

    public Pickup SelectPickupForMultiPlayer()
    {
        return SelectProbability(multiplayer);
    }

    //helper functions to filter spawn of pickups in career mode
    float FilteredPropbability(PickupProbability p)
    {
        // In career mode with a weapon list set, types missing from that list get weight 0 and
        // take no share of the draw; otherwise the configured probability is returned unchanged.
        if( Globals.GameType == GameType.Career && VRacer.DataModel.CareerNode.CareerWeaponList != null )
        {
            if( !VRacer.DataModel.CareerNode.CareerWeaponList.Contains( p.type ) )
            {
                return 0;
            }
        }

        return p.probability;
    }

    Pickup SelectProbability(List<PickupProbability> list)
    {
        // The list must hold at least one entry, since list[0] is read unconditionally below.
        float totalProba = 0;
        for (int i = 0; i < list.Count; i++)
        {
            totalProba += FilteredPropbability(list[i]);
        }

        float r;
        int index;

        const int maxTries = 5;
        Pickup pickup = Pickup.Mine;
        // Up to six draws (t from 0 to maxTries): a draw whose type was already spawned is
        // retried, and the last one is kept regardless.
        for( int t = 0; t <= maxTries; ++t)
        {
            float i = FilteredPropbability(list[0]); ;
            index = 0;
            r = Random.Range( 0, totalProba );
            // Walks the cumulative weights until r no longer exceeds them. With weights 1, 2, 1
            // (total 4) and r = 2.5: 2.5 > 1 moves to index 1 with sum 3, then 2.5 > 3 fails, so
            // index 1 is picked.
            while( index < list.Count - 1 && r > i )
            {
                ++index;
                i += FilteredPropbability( list[index] );
            }
            pickup = list[index].type;

            if( t == maxTries || !_spawnedTypes.Contains(pickup) ) break; //select this one anyway or different from already spawned
        }

        // Records the returned type so later calls try to avoid repeating it.
        if( !_spawnedTypes.Contains( pickup ) )
            _spawnedTypes.Add(pickup);

        return pickup;
    }

    public void ClearSpawnedPickupTypes()
    {
        _spawnedTypes.Clear();
    }

    /// <summary>
    /// Shared by every selection table until ClearSpawnedPickupTypes is called.
    /// </summary>
    List<Pickup> _spawnedTypes = new List<Pickup>();

    void OnValidate()
    {
        // Editor hook that labels the first four difficulty entries by index so their type strings
        // match these names.
        string[] names = { "rookie", "advanced", "expert", "nightmare" };
        for ( int i = 0; i < Mathf.Min(4,difficulty.Count); ++i )
        {
            difficulty[i].type = names[i];
        }
    }
}
