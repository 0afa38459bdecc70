/*
 * Tests LocalizationManager against a small tab-separated table written to the test's data path
 * and registered as "$localizationData". The header row names the languages after a description
 * and a key column. Keys match without regard to case, and a "|" marks literal text. Labels under
 * a LocalizedSpace take that space as their key prefix. A language change reaches labels a frame
 * later, and the default language survives EngineHost.Reset.
 */
using System.IO;
using Meltetor.UI;
using Meltetor.UI.Interface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests : GameTest
{
    /// <summary>
    /// Rows hold a description, a key, then one cell per language. "Press|start" shows a "|" inside
    /// a cell becoming a line break. The blank row and the keyless last row cover empty cells.
    /// </summary>
    const string Table =
        "desc\tkey\ten\tfr\n" +
        "title\tMenu.Title\tHello\tBonjour\n" +
        "two lines\tmenu.help\tPress|start\t\n" +
        "blank\tmenu.blank\t\t\n" +
        "\t\tno key\n";

    /// <summary>A scene with the table at "$localizationData", a file of the test's data path.</summary>
    LocalizationManager Scene()
    {
        string file = Path.Combine(DataPath, "vracer.tsv");
        File.WriteAllText(file, Table);
        Make<AssetLocator>("locator", l => l.paths = new[] { new AssetLocator.PathFinder { name = "localizationData", exe = file } });
        Make<UIMainController>("ui");
        return Make<LocalizationManager>("localization");
    }

    static Text Label(string name, string text, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        Text label = go.AddComponent<Text>();
        label.text = text;
        return label;
    }

    [Fact]
    public void KeysAreLookedUpInTheTableAndTheLanguageChoiceIsKept()
    {
        LocalizationManager localization = Scene();
        // Keys match regardless of case. An unknown key comes back wrapped in percent signs.
        Assert.Equal("Hello", localization.Get("menu.TITLE"));
        Assert.Equal("%menu.none%", localization.Get("menu.none"));

        localization.SetDefaultLanguage("fr");
        Assert.Equal("Bonjour", localization.Get("menu.title"));

        // After a reset and a fresh scene French is still chosen, so SetDefaultLanguage keeps the
        // choice beyond the scene.
        EngineHost.Reset(DataPath);
        Assert.Equal("Bonjour", Scene().Get("menu.title"));
    }

    [Fact]
    public void CellsFallBackToTheFirstLanguageAndLiteralsPassThrough()
    {
        LocalizationManager localization = Scene();
        localization.SetLanguage("fr");

        // menu.help has no French cell, so the English one is used. menu.blank has no cell in
        // either language and is treated as missing.
        Assert.Equal("Press\nstart", localization.Get("menu.help"));
        Assert.Equal("%menu.blank%", localization.Get("menu.blank"));
        // Text from a "|" onward is returned as is, even after a key prefix.
        // PreventFurtherLocalization puts a "|" before the translation, so a later Get leaves it
        // alone.
        Assert.Equal("as is", localization.Get("|as is"));
        Assert.Equal("as is", localization.Get("menu.|as is"));
        Assert.Equal("|Bonjour", localization.PreventFurtherLocalization("menu.title"));
    }

    [Fact]
    public void ALanguageTheTableDoesNotHoldFallsBackToTheFirstAndAForcedOneIsLookedUpInstead()
    {
        LocalizationManager localization = Scene();
        // A language the header lacks falls back to the first language column.
        localization.SetLanguage("klingon");
        Assert.Equal("Hello", localization.Get("menu.title"));

        localization.SetLanguage("fr");
        // With forcedLanguage set, lookups give the English text while currentLanguage still reads
        // fr.
        localization.forcedLanguage = "e";
        localization.SetLanguage(localization.currentLanguage);
        Assert.Equal("Hello", localization.Get("menu.title"));
        Assert.Equal("fr", localization.currentLanguage);
    }

    [Fact]
    public void LabelsAreTranslatedInTheirSpaceAndRefreshedOnALanguageChange()
    {
        LocalizationManager localization = Scene();
        Text title = null, free = null;
        EngineHost.Build(() =>
        {
            GameObject menu = new GameObject("menu");
            // Labels beneath take "menu" as their key prefix, so a label whose text is "title"
            // looks up menu.title.
            menu.AddComponent<LocalizedSpace>().space = "menu";
            title = Label("title", "title", menu.transform);
            title.gameObject.AddComponent<LocalizedText>();
            free = Label("free", "free");
            free.gameObject.AddComponent<LocalizedText>().key = "|free text";
        });
        // Labels built this way are translated on the next frame.
        EngineHost.Frame();
        Assert.Equal("Hello", title.text);
        Assert.Equal("free text", free.text);

        bool changed = false;
        localization.OnLanguageChanged += () => changed = true;
        localization.SetLanguage("fr");
        // Labels pick up the new language only on the following frame.
        Assert.Equal("Hello", title.text);
        EngineHost.Frame();
        Assert.Equal("Bonjour", title.text);
        Assert.True(changed);
    }
}
