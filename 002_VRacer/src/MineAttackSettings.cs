using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tuning of the Mine Attack mode: the countdown and the time won at gates and checkpoints, the
/// spacing of gates, mines and walls along the track, the gate row template and what random rows
/// hold, the combo scores, the machine gun's ammo and the penalty of hitting a wall. Values that
/// vary from one spawn to the next are ranges drawn at each use.
/// </summary>
[CreateAssetMenu(fileName = "MineAttackSettings", menuName = "VRacer/MineAttackSettings", order = 1)]
public class MineAttackSettings : ScriptableObject
{
    /// <summary>
    /// A value drawn at random between min and max at each use.
    /// </summary>
    [Serializable]
    public class RandomRange
    {
        public float min;
        public float max;

        public RandomRange()
        {
        }

        public RandomRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float Value()
        {
            return UnityEngine.Random.Range(min, max);
        }

        /// <summary>
        /// A whole number from min to max, both included.
        /// </summary>
        public int IntValue()
        {
            return UnityEngine.Random.Range(Mathf.RoundToInt(min), Mathf.RoundToInt(max) + 1);
        }
    }

    [Header("Time")]
    public float countdownTime = 60f;
    public float gateExtraTime = 1f;
    public float spacingBetweenCheckpoints = 1000f;
    [Tooltip("Share of the time lost in the curvy section given back at a checkpoint")]
    public RandomRange regainLostTimePercentage = new RandomRange(0.5f, 0.5f);

    [Header("Score")]
    public float pointsPerSecond = 10f;
    public SettingsComboMultiplier gateComboMultiplier = new SettingsComboMultiplier();
    public SettingsComboMultiplier mineComboMultiplier = new SettingsComboMultiplier();

    [Header("Spawning, in track points")]
    public RandomRange segmentsBetweenGates = new RandomRange(30, 40);
    public RandomRange segmentsBetweenMines = new RandomRange(2, 4);
    public RandomRange mineWaveCount = new RandomRange(3, 6);
    public RandomRange mineWaveProbability = new RandomRange(0.3f, 0.3f);
    public int curvatureCheckSafeCount = 10;
    [Tooltip("Every Nth row is a wall row instead of a gate")]
    public int wallEveryNGates = 4;
    public RandomRange movingGateProbability = new RandomRange(0.5f, 0.5f);
    [Tooltip("Offset of a gate from the race line toward the centre, as a share of the track width")]
    public RandomRange distanceFromRaceline = new RandomRange(0.1f, 0.2f);
    public PickupRow pickupRow;
    [Tooltip("What the slots of a random row hold, with their weights")]
    public List<AISettingsData.PickupProbability> rowPickups = new List<AISettingsData.PickupProbability>();

    [Header("Wall hit")]
    public float dropSpeedPercentage = 0.3f;
    public float slowDownTime = 0.5f;

    [Header("Machine gun")]
    public int totalAmmo = 20;
    public float refillTimer = 1f;
    public bool lockToBike;
    [Tooltip("Largest sideways distance of a target in front")]
    public float sideRange = 5f;

    public float GateExtraTime => gateExtraTime;

    public int GetWallEveryNGates()
    {
        return Mathf.Max(1, wallEveryNGates);
    }

    /// <summary>
    /// One of rowPickups, drawn by weight; None when the list is empty.
    /// </summary>
    public Pickup GetRandomPickup()
    {
        float total = 0;
        foreach (AISettingsData.PickupProbability p in rowPickups)
        {
            total += Mathf.Max(0, p.probability);
        }
        if (total <= 0)
        {
            return Pickup.None;
        }
        float pick = UnityEngine.Random.value * total;
        foreach (AISettingsData.PickupProbability p in rowPickups)
        {
            pick -= Mathf.Max(0, p.probability);
            if (pick < 0)
            {
                return p.type;
            }
        }
        return rowPickups[rowPickups.Count - 1].type;
    }
}
