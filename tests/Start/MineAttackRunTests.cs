using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VRacerStart;
using Xunit;

/// <summary>
/// Mine attack (the quick race's neon mode): a run against the clock through gates and mines,
/// its HUD and its leaderboard.
/// </summary>
public class MineAttackRunTests : GameTest
{
    /// <summary>
    /// Rides as RaceTests.Ride does, aiming at the next gate ahead (else the middle of the road),
    /// firing the machine gun at the mines one second in two, easing off the throttle above 180 km/h,
    /// for a minute and a half; then lets the countdown run out; gives the HUD's lines seen.
    /// </summary>
    static List<string> RideThroughTheGates()
    {
        List<string> seen = new List<string>();
        double bias = 0;
        Program.Run("down mouse");
        for (int i = 0; i < 360 && !RaceTests.UiState.StartsWith("main.podium"); i++)
        {
            Transform bike = Globals.MainBike.motoRoot.transform;
            Vector3 p = bike.position;
            double at = Math.Atan2(p.z, p.x), ahead = 0.6, target = 150;
            foreach (PickupRow row in UnityEngine.Object.FindObjectsOfType<PickupRow>().Where(r => r.data.pickupType.FirstOrDefault() == Pickup.Gate))
            {
                Vector3 q = row.transform.position;
                double d = Math.Atan2(q.z, q.x) - at;
                d -= 2 * Math.PI * Math.Floor(d / (2 * Math.PI));
                if (d > 0.02 && d < ahead)
                {
                    ahead = d;
                    target = new Vector2(q.x, q.z).magnitude;
                }
            }
            double r = new Vector2(p.x, p.z).magnitude, error = (Math.Atan2(p.x, -p.z) - Math.Atan2(bike.forward.z, bike.forward.x)) * 180 / Math.PI;
            error -= 360 * Math.Round(error / 360);
            bias = Math.Clamp(bias + 0.002 * (r - target), -1, 1);
            double steer = Math.Clamp(-(0.03 * error + 0.05 * (r - target) + bias), -1, 1);
            Program.Run(string.Format(CultureInfo.InvariantCulture, "mouse {0:F3} {1}", (steer + 1) / 2, Globals.MainBike.Gears.CurrentSpeed > 180 ? 0.5 : 1));
            Program.Run(i % 8 < 4 ? "down LIndexTrigger" : "up LIndexTrigger");
            Program.Run("seconds 0.25");
            foreach (Text text in UnityEngine.Object.FindObjectOfType<MineAttackHUD>()?.GetComponentsInChildren<Text>() ?? new Text[0])
            {
                seen.Add(text.name + " " + text.text);
            }
        }
        Program.Run("up mouse");
        Program.Run("up LIndexTrigger");
        for (int i = 0; i < 30 && !RaceTests.UiState.StartsWith("main.podium"); i++)
        {
            Program.Run("seconds 5");
        }
        return seen;
    }

    [Fact]
    public void ARunScoresGatesAndMinesWithCombosOnItsHudAndPostsTheScoreToTheNeonLeaderboard()
    {
        Boot.Start(DataPath);
        Program.Run("seconds 12");
        RaceTests.Play(2, 4); // quick race, neon
        Assert.Equal("RoadNeon", GameObject.Find("Road").GetComponent<MeshRenderer>().sharedMaterial.name);
        // the checkpoints' spacing fits the ring: one further would wrap round to just ahead
        Assert.InRange(Resources.Load<MineAttackSettings>("Settings/MineAttack").spacingBetweenCheckpoints, 100, Globals.Track.TrackInfo.Length);
        List<string> seen = RideThroughTheGates();
        int score = Globals.RaceResults.score;

        Assert.Contains("Time 60", seen);
        Assert.Contains("GateCombo x 2", seen);
        Assert.Contains("MineCombo x 2", seen);
        Assert.Contains("Popup + 100", seen);
        Assert.True(Globals.ScoreDetails.gateCombo > 0 && Globals.ScoreDetails.mineCombo > 0);
        RaceTests.ThroughThePodium();
        Program.Run("click ReplayStep/Menu");
        Program.Run("seconds 3");
        Assert.Equal("main.selectmode.quickrace.neon", RaceTests.UiState);
        Assert.Contains("Leaderboard/Entries/Entry(Clone)/Rider [Text] \"Player\"\nUI/States/RaceSetup/Options/Leaderboard/Entries/Entry(Clone)/Time [Text] \"" + score.ToString("N0", CultureInfo.InvariantCulture) + "\"", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }
}
