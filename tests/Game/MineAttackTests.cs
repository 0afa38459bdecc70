/*
 * Tests the mine attack settings: the gate combo multiplier's scoring and the random draws for
 * pickups, wave sizes and walls. Each test instantiates a copy of the asset, and the combo test
 * works on a further Clone so that it can check the asset's own counter is untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MineAttackTests : GameTest
{
    /// <summary>The settings asset as a race loads it, with a gate combo of 50 points, two hits a step, up to x3.</summary>
    static MineAttackSettings Settings()
    {
        MineAttackSettings asset = ScriptableObject.CreateInstance<MineAttackSettings>();
        asset.gateComboMultiplier = new SettingsComboMultiplier { pointsPerHit = 50, hitsPerStep = 2, maxMultiplier = 3 };
        return Object.Instantiate(asset);
    }

    [Fact]
    public void GateHitsInARowRaiseTheMultiplierUpToItsMaximumAndMissesLowerIt()
    {
        MineAttackSettings settings = Settings();
        SettingsComboMultiplier combo = settings.gateComboMultiplier.Clone();
        List<int> scored = new List<int>(), combos = new List<int>();
        combo.OnAdditionalScore += scored.Add;
        combo.OnComboChanged += combos.Add;

        // Each hit scores 50 times the multiplier, which rises every two hits up to 3: 50, 50,
        // 100, 100, 150, 150, for 600 in all.
        for (int i = 0; i < 6; i++) combo.Increment();
        Assert.Equal(new[] { 50, 50, 100, 100, 150, 150 }, scored);
        Assert.Equal(new[] { 2, 3 }, combos);
        // Decrement drops the multiplier to 2 and the next hit scores 100. Reset drops it to 1 and
        // reports that. Decrement at 1 reports nothing, and a single hit is not enough to raise
        // it, so the last hit scores 50.
        combo.Decrement();
        combo.Increment();
        combo.Reset();
        combo.Decrement();
        combo.Increment();
        Assert.Equal(new[] { 2, 3, 2, 1 }, combos);
        Assert.Equal(600 + 100 + 50, combo.Score);
        Assert.Equal(0, settings.gateComboMultiplier.Score); // the asset's template is left alone
    }

    [Fact]
    public void RandomRowsAndRangesDrawAsTheirSettingsSay()
    {
        MineAttackSettings settings = Settings();
        // With no row pickups, the draw gives None.
        Assert.Equal(Pickup.None, settings.GetRandomPickup());
        // Only Turbo has a non-zero probability, so it is always drawn.
        settings.rowPickups.Add(new AISettingsData.PickupProbability { type = Pickup.Mine, probability = 0 });
        settings.rowPickups.Add(new AISettingsData.PickupProbability { type = Pickup.Turbo, probability = 2 });
        HashSet<int> counts = new HashSet<int>();
        for (int i = 0; i < 200; i++)
        {
            Assert.Equal(Pickup.Turbo, settings.GetRandomPickup());
            // Over 200 draws, the default wave count gives every value from 3 to 6.
            counts.Add(settings.mineWaveCount.IntValue());
        }
        Assert.Equal(new HashSet<int> { 3, 4, 5, 6 }, counts);

        // A setting of 0 is read as 1.
        settings.wallEveryNGates = 0;
        Assert.Equal(1, settings.GetWallEveryNGates());
    }
}
