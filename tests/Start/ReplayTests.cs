using System.IO;
using System.Linq;
using Meltetor;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VRacerStart;
using Xunit;

/// <summary>
/// Replays, director mode and photos, from the start's boot: a race's replay played back, saved and
/// loaded in the director, a film made of shots and keyframes saved with it, photos taken in photo
/// mode and with the race's handheld camera.
/// </summary>
public class ReplayTests : GameTest
{
    void Boot()
    {
        VRacerStart.Boot.Start(DataPath);
        Program.Run("seconds 12");
    }

    /// <summary>A free ride alone, one lap without weapons, from the main menu to its replay.</summary>
    static void RideAlone()
    {
        foreach (string line in new[] { "click NavButton(Clone)#2", "seconds 1", "click NavButton(Clone)#3", "seconds 1", "click RaceOptions", "click Laps/Previous", "click Laps/Previous", "click Opponents/Previous", "click Opponents/Previous", "click Weapons/Previous", "click Play", "seconds 8", "click Start" })
        {
            Program.Run(line);
        }
        RaceTests.Ride(() => RaceTests.UiState == "main.podium.replay");
        Program.Run("seconds 2");
    }

    /// <summary>Clicks a save button and waits for the popup that tells the file is written (the game writes it on a worker), then closes it.</summary>
    static void Save(string button, string saved)
    {
        Program.Run("click " + button);
        Assert.True(RunUntil(() => EngineHost.Screen().Contains("Popup(Clone)/Text [Text] \"" + saved + "\"")));
        Program.Run("click OK");
    }

    /// <summary>Saves the replay shown and opens it in the director, as the save's popups offer, then loads it there.</summary>
    static void SaveAndDirect()
    {
        Save("Save", "Replay saved");
        foreach (string line in new[] { "seconds 1", "click OK", "seconds 3", "click Replay(Clone)", "click Load", "seconds 6" })
        {
            Program.Run(line);
        }
    }

    static IRaceReplayManager Replays => JServices.Get<IRaceReplayManager>();

    [Fact]
    public void ARaceIsReplayedAsItWasRiddenThenSavedAndLoadedInTheDirector()
    {
        Boot();
        RaceTests.Play(2, 1);
        RaceTests.Ride(() => RaceTests.UiState == "main.podium.results");
        RaceTests.ThroughThePodium();
        Program.Run("seconds 3");

        Assert.Equal(6, Replays.ReplayOpponents.Count);
        float frame = TimeManager.Instance.CurrentRaceFrame;
        Assert.True(frame > 90);
        foreach (Opponent rider in Replays.ReplayOpponents)
        {
            Assert.True(Vector3.Distance(rider.ReplayAnim.Evaluate(frame).Position, rider.bike.transform.position) < 0.01f, rider.name);
        }
        Assert.Contains("MiniMap/Time [Text] \"" + Timer.Display(TimeManager.Instance.CurrentRaceTime) + "\"", EngineHost.Screen());

        SaveAndDirect();
        Assert.Equal("main.selectmode.director.dirloading", RaceTests.UiState);
        Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Replays"), "Combat - Moon Base - *.replay"));
        Assert.Equal(6, Replays.ReplayOpponents.Count(o => o.bike != null && o.bike.gameObject.activeInHierarchy));
        float time = Replays.Time;
        Program.Run("seconds 1");
        Assert.InRange(Replays.Time - time, 0.9f, 1.1f);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AFilmOfShotsAndKeyframesIsSavedWithItsReplayAndLoadedBack()
    {
        Boot();
        RideAlone();
        SaveAndDirect();
        IFilmController films = JServices.Get<IFilmController>();
        // a key one second in; a second shot one second later, with its own key a second after
        foreach (string line in new[] { "click Timeline/Play", "seconds 1", "click Timeline/Play", "click Film/AddKey", "click Timeline/Play", "seconds 1", "click Timeline/Play", "click Film/AddShot", "click Timeline/Play", "seconds 1", "click Timeline/Play", "click Film/AddKey" })
        {
            Program.Run(line);
        }
        Save("Film/SaveFilm", "Film saved with the replay");
        string[] Frames() => films.Film.shots.Select(s => string.Join(",", s.keyframes.Select(k => k.frame))).ToArray();
        string[] made = Frames();
        Assert.Equal(2, made.Length);
        int[] first = made[0].Split(',').Select(int.Parse).ToArray(), second = made[1].Split(',').Select(int.Parse).ToArray();
        Assert.Equal(3, first.Length);
        Assert.True(first[0] == 0 && first[1] < first[2] && first[2] < second[1]);
        Assert.Equal(first[2], second[0]); // the shot starts where the one before ends

        Program.Run("click Director/Back");
        Program.Run("seconds 1");
        Assert.Equal("main.selectmode.director", RaceTests.UiState);
        Assert.Null(films.Film);
        Program.Run("click Replay(Clone)");
        Program.Run("click Load");
        Program.Run("seconds 6");
        Assert.Equal(made, Frames());
        float time = Replays.Time;
        Program.Run("seconds 1");
        Assert.True(Replays.Time > time);

        // keys either side of the half-track wrap: the free camera crosses it, not back along the ring
        Program.Run("click Director/Back");
        Program.Run("seconds 1");
        string path = Directory.GetFiles(Path.Combine(DataPath, "Replays")).Single();
        RaceReplayManager.ReplayData data = RaceReplayManager.ReplayData.Deserialize(File.ReadAllBytes(path));
        JObject film = JObject.Parse(data.film);
        foreach (JToken shot in film["shots"]["$values"])
        {
            int index = 0;
            foreach (JToken key in shot["keyframes"]["$values"]) key["value"]["pz"] = index++ % 2 == 0 ? 465f : -465f;
        }
        data.film = film.ToString();
        File.WriteAllBytes(path, data.Serialize());
        Program.Run("click Replay(Clone)");
        Program.Run("click Load");
        for (int step = 0; step < 60; step++)
        {
            Program.Run("seconds 0.1");
            BikeRigFreeCam camera = Object.FindObjectOfType<BikeRigFreeCam>();
            Assert.True(camera == null || Mathf.Abs(((ViewInfo)camera.CurrentValue).pz) > 460, "step " + step);
        }

        // a film naming other types than the film's is not loaded: the director starts a new one
        Program.Run("click Director/Back");
        Program.Run("seconds 1");
        data = RaceReplayManager.ReplayData.Deserialize(File.ReadAllBytes(path));
        data.film = data.film.Replace("Meltetor.VShot, Game", "System.IO.FileInfo, System.IO.FileSystem");
        File.WriteAllBytes(path, data.Serialize());
        Program.Run("click Replay(Clone)");
        Program.Run("click Load");
        Program.Run("seconds 6");
        Assert.Equal(new[] { "0" }, Frames());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void PhotosGoToTheRollKeptAcrossRunsAndTheSharedOnesToTheLibrary()
    {
        Boot();
        RideAlone();
        foreach (string line in new[] { "click Photo", "seconds 1", "click TurnOn", "click ColorGradingFx", "slide ColorGrading/Saturation 0.8", "press RIndexTrigger", "seconds 1", "click SaveToRoll", "seconds 2", "click Retry", "click TakePhoto", "click SaveToRoll", "seconds 2", "click Share", "seconds 1", "click Exit", "seconds 1" })
        {
            Program.Run(line);
        }
        Assert.Equal("main.podium.replay", RaceTests.UiState);
        string folder = Path.Combine(DataPath, "Screenshots");
        Assert.Equal(new[] { "vracer_screenshot_0.jpg", "vracer_screenshot_0.png", "vracer_screenshot_1.jpg" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(1, ScriptableObject.CreateInstance<PhotoAchievement>().Compute(null));

        // another run: the roll still holds the two photos; a race's pause hands the camera, which shares from it
        EngineHost.Reset(DataPath);
        Boot();
        Assert.DoesNotContain("SlideShow/Frame/Tip", EngineHost.Screen());
        RaceTests.Play(2, 1);
        foreach (string line in new[] { "key Escape", "click Photo", "seconds 1", "click OpenRoll", "seconds 1" })
        {
            Program.Run(line);
        }
        Assert.Contains("Roll/Index [Text] \"1/2\"", EngineHost.Screen());
        int shared = ScriptableObject.CreateInstance<PhotoAchievement>().Compute(null);
        Program.Run("click ShareFromRoll");
        Assert.Equal(2, Directory.GetFiles(folder, "*.png").Length);
        Assert.Equal(shared + 1, ScriptableObject.CreateInstance<PhotoAchievement>().Compute(null));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AReplayFileKeepsItsRidesContextAndFilmAndOtherDataIsRefused()
    {
        BikeAnimationController ride = new BikeAnimationController(new VRacer.DataModel.BikeSkin()) { User = "Ann", raceTime = 12f };
        ride.Record(0, new BikeData(0f, 0f, 10f, 0f, 0f, Vector3.zero, Quaternion.identity));
        ride.Record(1, new BikeData(0f, 0f, 20f, 0f, 0f, Vector3.forward, Quaternion.identity));
        RaceReplayManager.ReplayData data = new RaceReplayManager.ReplayData
        {
            ctx = new VRacer.DataModel.GameContext { trackId = "moon", lapCount = 2 },
            film = "{\"shots\":[]}"
        };
        data.replays.Add(new RaceReplayManager.PlayerData(ride, "Ann", 7, "livery"));

        RaceReplayManager.ReplayData read = RaceReplayManager.ReplayData.Deserialize(data.Serialize());
        Assert.Equal(("moon", 2, "{\"shots\":[]}"), (read.ctx.trackId, read.ctx.lapCount, read.film));
        RaceReplayManager.PlayerData rider = read.replays.Single();
        Assert.Equal(("Ann", 7, "livery", 2), (rider.name, rider.playerId, rider.livery, rider.Animation.TotalFrameCount));
        Assert.Equal(Vector3.forward, rider.Animation.Evaluate(1).Position);

        Assert.Null(RaceReplayManager.ReplayData.Deserialize(new byte[] { 1, 2, 3 }));
        Assert.Empty(EngineHost.Errors);
    }
}
