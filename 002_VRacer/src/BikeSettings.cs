/*
 * Serializable tuning values for end-of-race deceleration, banking and handlebar angle.
 */
using UnityEngine;

[System.Serializable]
public class BikeSettings
{
    public float endOfRaceDeceleration = 100;
    public float maxBankAngle = 60;
    public float bankDamp = 0.1f;
    public float handleBarAngle = 15;
    public float bankSpeedSlowDownPercentage = 5;
}
