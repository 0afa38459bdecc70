using UnityEngine;

namespace Meltetor
{
    /// <summary>
    /// A bike's stats as multipliers of the gear settings: 1 leaves a value as it is. GearSettingsData
    /// applies them to its engine power, top speed, brakes and handling; a bike's Gears can take
    /// another set on top (Gears.Modifier); the shield multiplier is shown in the bike stats.
    /// </summary>
    [CreateAssetMenu(fileName = "BikeSettings", menuName = "VRacer/BikeSettingsData", order = 1)]
    public class BikeSettingsData : ScriptableObject
    {
        public float enginePowerMultiplier = 1f;
        public float speedMultiplier = 1f;
        public float brakePowerMultiplier = 1f;
        public float handlingMultiplier = 1f;
        public float shieldMultiplier = 1f;
    }
}
