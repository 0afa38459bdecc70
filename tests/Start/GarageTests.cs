/*
 * Drives the garage from the main menu. One test buys a new livery, edits it in the decal editor,
 * saves it and exits, then reboots to check its layers, decals and colour, that it is painted on
 * the main bike and carried in the compressed shared livery, and finally deletes it. The other
 * reads a bike variation's stat bars, checks that an unbought variation is only previewed, and
 * then that once bought it is selected and applied to the main bike.
 */
using System;
using System.IO;
using System.Linq;
using Livery;
using Meltetor.StateMachines;
using UnityEngine;
using VRacer.DataModel;
using VRacerStart;
using Xunit;

/// <summary>
/// The garage, booted as start/ boots it and driven by the start's own input events.
/// </summary>
public class GarageTests : GameTest
{
    /// <summary>
    /// Path prefix of the garage's scrolling list, joined with item names in clicks and screen
    /// lookups.
    /// </summary>
    const string List = "UI/States/MainPanel/ListScroll/Content/";
    const string Editor = "Editor/DecalEditor/";

    static string UiState => StateManager.Instance.GetStateMachine("ui").CurrentStateFullId;

    /// <summary>
    /// Sends each event to Program.Run in the order given.
    /// </summary>
    void Run(params string[] events)
    {
        foreach (string e in events) Program.Run(e);
    }

    void BootToGarage()
    {
        Boot.Start(DataPath);
        // The fourth nav button opens the garage from the main menu, and three seconds let it
        // load.
        Run("seconds 12", "click UI/States/MainPanel/List/NavButton(Clone)#4", "seconds 3");
    }

    [Fact]
    public void ALiveryPaintedSavedAndExitedIsListedAndOnTheMainBikeAfterARestart()
    {
        BootToGarage();
        // The sequence buys a new livery slot, opens it in the editor, places a logo decal sprayed
        // at 960, 540, adds a layer and a text decal, sets the main colour from the fourth preset,
        // then saves and backs out twice to the main menu.
        Run("click UI/States/Garage/Selection/Paint", "seconds 3",
            "click " + List + "NewLivery(Clone)/Buy/BuyButton", "seconds 3",
            "click " + List + "livery_1/Edit", "seconds 3",
            "click " + Editor + "Tabs/Decals", "click " + Editor + "Panels/Decals/Group/Next",
            "click " + Editor + "Panels/Decals/LogoTools/NewLogo", "click " + Editor + "Panels/Decals/Items/Item(Clone)",
            "spray 960 540",
            "click " + Editor + "Tabs/Layers", "click " + Editor + "Panels/Layers/LayerList/NewLayer",
            "click " + Editor + "Tabs/Text", "spray 900 600",
            "click " + Editor + "Tabs/Paint", "click " + Editor + "Panels/Paint/MainColor",
            "click " + Editor + "ColorEditor(Clone)/Presets/Preset(Clone)#4", "click " + Editor + "ColorEditor(Clone)/OK",
            "click " + Editor + "Exit", "click SaveDialog/Dialog/Save", "seconds 2",
            "click UI/States/Garage/Nav/Back", "seconds 2", "click UI/States/Garage/Nav/Back", "seconds 2");
        // The cloud save's write time is taken before the exit, so the save that the exit triggers
        // can be told apart from earlier ones.
        string cloud = Directory.GetFiles(Path.Combine(DataPath, "cloudsave")).Single();
        DateTime written = File.GetLastWriteTimeUtc(cloud);
        Run("click ExitGame/Exit"); // the profile is saved as the exit is asked
        Assert.True(RunUntil(() => File.GetLastWriteTimeUtc(cloud) > written));
        Run("click Popup(Clone)/OK", "seconds 3");
        Assert.True(EngineHost.QuitRequested);
        Assert.Empty(EngineHost.Errors);

        // Quit and then Reset close the first session before the same data folder is booted again.
        EngineHost.Quit();
        EngineHost.Reset();
        BootToGarage();
        Run("click UI/States/Garage/Selection/Paint", "seconds 3");

        Assert.Contains(List + "livery_1/Name [InputField] \"Livery\"", EngineHost.Screen());
        ILiveryService liveries = JServices.Get<ILiveryService>();
        // The livery is looked up by id 2001, the same id that the main bike's skin selects below.
        DecalComposition saved = liveries.GetLivery(2001);
        // Layers in order: the paint layer, the decals layer holding the logo, and the added layer
        // holding the text.
        Assert.Equal(new[] { "Paint", "Decals", "Layer 2" }, saved.layers.Select(l => l.name));
        Assert.Equal(DecalData.LOGO, saved.layers[1].decals.Single().libraryId);
        Assert.Equal(DecalData.TEXT, saved.layers[2].decals.Single().libraryId);
        Assert.Equal(new Color(0.9f, 0.8f, 0.1f, 1f), saved.mainColor); // the helmet's yellow, a colour in use
        BikeFade bike = Globals.MainBike.GetComponent<BikeFade>();
        Assert.Equal(2001, bike.skin.selectedLiveries[0]);
        Material body = bike.model3D.GetComponentsInChildren<MeshRenderer>().First(r => r.sharedMaterial.name.Contains("Moto_Body")).sharedMaterial;
        // The body material's albedo must be the generator's first render texture itself, so the
        // bike shows the painted livery.
        Assert.Same(bike.GetComponent<BikeLiveryGenerator>().rt[0], body.GetTexture(BikeCustomizer.albedoProp));

        BikeSkin shared = new BikeSkin();
        // Decodes the player's current compressed livery into a fresh skin, so the comparisons
        // below check what survives compression.
        shared.ReadSharedLivery(liveries.GetPlayerCurrentLiveryCompressed());
        DecalComposition read = shared.SharedLivery.list[0];
        Assert.Equal(saved.layers.Select(l => l.decals.Count), read.layers.Select(l => l.decals.Count));
        Assert.Equal(saved.layers[2].decals[0].projection, read.layers[2].decals[0].projection);
        Assert.Contains(shared.SharedLivery.list, c => c.type == 3 && c.name == saved.layers[1].decals[0].data); // its logo goes along

        // Deleting takes the popup's confirmation; afterwards the service no longer has 2001 and
        // the list no longer shows it.
        Run("click UI/States/Garage/Liveries/List/Delete", "click Popup(Clone)/OK", "seconds 1");
        Assert.False(liveries.Exists(2001));
        Assert.DoesNotContain("livery_1", EngineHost.Screen());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void The450ccShowsItsStatsIsOnlyPreviewedUntilBoughtAndThenGivesTheMainBikeItsStats()
    {
        BootToGarage();
        string screen = EngineHost.Screen();
        // A bar shows its value's place in the range: (1.0 - 0.7) / 0.8 = 0.375, shown as 0.38,
        // and (1.15 - 0.7) / 0.8 = 0.5625, shown as 0.56.
        Assert.Contains(List + "type_0_variation_0/Stats/Stat/Bar [Bar] 0.38", screen); // engine 1.0 on 0.7..1.5
        Assert.Contains(List + "type_0_variation_1/Stats/Stat/Bar [Bar] 0.56", screen); // engine 1.15

        Run("click " + List + "type_0_variation_1/Select", "click UI/States/Garage/Nav/Back", "seconds 2");
        // Leaving with an unbought variation selected brings up a preview popup, and after OK the
        // selected variation is still 0.
        Assert.Contains("\"Preview\"", EngineHost.Screen());
        Run("click Popup(Clone)/OK", "seconds 2");
        Assert.Equal("main.selectmode", UiState);
        Assert.Equal(0, LocalSettingsManager.Instance.Settings.GetSelectedVariation(0));

        // The bank reads 0 after the purchase, so 5000 credits is exactly the variation's price.
        Globals.Profile.EarnCredits(5000);
        Run("click UI/States/MainPanel/List/NavButton(Clone)#4", "seconds 3",
            "click " + List + "type_0_variation_1/Buy/BuyButton", "seconds 2",
            "click UI/States/Garage/Nav/Back", "seconds 2");
        Assert.Equal("main.selectmode", UiState);
        Assert.Equal(1, LocalSettingsManager.Instance.Settings.GetSelectedVariation(0));
        Assert.Equal(0, Globals.Profile.raceHistory.credits);
        Assert.Equal(1.1f, Globals.MainBike.GetComponent<Gears>().Modifier.speedMultiplier);
        Assert.Empty(EngineHost.Errors);
    }
}
