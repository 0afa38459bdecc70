/*
 * Tests the livery data model and the services around it. A shared livery is JSON compressed to
 * base64 and read back into a BikeSkin, which sets the bike selection from it. A composition's
 * layers are sorted into paint and decals. The DecalManager edits layers with undo. The
 * LiveryService prices, numbers and deletes player liveries. The bike stats panel maps settings
 * onto bar fills. Each test builds its own objects, with Make for components and
 * ScriptableObject.CreateInstance for assets.
 */
using System.Collections.Generic;
using System.Linq;
using Livery;
using Meltetor;
using UnityEngine;
using UnityEngine.UI;
using VRacer.DataModel;
using Xunit;

public class LiveryTests : GameTest
{
    /// <summary>
    /// Layer 1 gets a logo decal with a non-identity projection and colour and a mirrored text
    /// decal, so a round trip checks a matrix, a colour, string data and a flag. The name carries
    /// the type so that compositions can be told apart.
    /// </summary>
    static DecalComposition Composition(int type, int variation, Color main)
    {
        DecalComposition c = new DecalComposition(type, variation, main) { name = "custom" + type, palette = "255,0,0,255" };
        Matrix4x4 projection = Matrix4x4.TRS(new Vector3(0.1f, 0.2f, 0.3f), Quaternion.Euler(10, 20, 30), new Vector3(0.5f, 0.5f, 1));
        c.layers[1].decals.Add(new DecalData { libraryId = DecalData.LOGO, data = "logo7", color = new Color(0.25f, 0.5f, 0.75f, 1), projection = projection });
        c.layers[1].decals.Add(new DecalData { libraryId = DecalData.TEXT, data = "$player", color = Color.red, mirror = true });
        return c;
    }

    [Fact]
    public void ASharedLiveryComesBackWithTheSameCompositionsAndSelectsTheirVariations()
    {
        DecalCompositionList sent = new DecalCompositionList();
        sent.list.Add(Composition(0, 2, new Color(0.1f, 0.2f, 0.3f, 1)));
        sent.list.Add(Composition(2, 1, Color.blue));
        BikeSkin skin = new BikeSkin();

        // The string takes the same serialize-then-compress path as shared data, so
        // ReadSharedLivery has to decompress it and then parse it.
        skin.ReadSharedLivery(Zipper.CompressStringToBase64(sent.ToJSON()));

        // Each composition sets the variation of its own bike type: type 0 gets 2, type 2 gets 1,
        // and type 1, which is not in the list, stays at 0. Reading a shared livery selects no
        // stored livery, so all three entries are -1.
        Assert.Equal(new[] { 2, 0, 1 }, skin.selectedVariations);
        Assert.Equal(new[] { -1, -1, -1 }, skin.selectedLiveries);
        Assert.Equal(2, skin.SharedLivery.list.Count);
        DecalComposition a = sent.list[0], b = skin.SharedLivery.list[0];
        Assert.Equal(a.name, b.name);
        Assert.Equal(a.mainColor, b.mainColor);
        Assert.Equal(a.layers.Count, b.layers.Count);
        DecalData d = b.layers[1].decals[0];
        Assert.Equal(a.layers[1].decals[0].projection, d.projection);
        Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1), d.color);
        Assert.Equal("logo7", d.data);
        Assert.True(b.layers[1].decals[1].mirror);
    }

    [Fact]
    public void ASingleCompositionIsReadAsAListAndUnreadableDataClearsTheSharedLivery()
    {
        BikeSkin skin = new BikeSkin();
        // Zipped on a single composition gives data that is not a list. The reader still accepts
        // it as a one-item list and sets variation 2 for type 1.
        skin.ReadSharedLivery(Composition(1, 2, Color.red).Zipped());
        Assert.Equal(2, skin.selectedVariations[1]);
        Assert.Equal(Color.red, Assert.Single(skin.SharedLivery.list).mainColor);

        // This is set before the bad read to show that unreadable data clears SharedLivery but
        // leaves the livery selection as it was.
        skin.selectedLiveries[0] = 5;
        skin.ReadSharedLivery("not base64!");
        Assert.Null(skin.SharedLivery);
        Assert.Equal(5, skin.selectedLiveries[0]);
        skin.ReadSharedLivery(Composition(1, 2, Color.red).Zipped());
        // After a valid read has filled SharedLivery again, an empty string clears it too.
        skin.ReadSharedLivery("");
        Assert.Null(skin.SharedLivery);
    }

    [Fact]
    public void FixLayersGathersVisiblePaintInLayerZeroAndMovesDecalsAboveIt()
    {
        // The new composition has two layers. Paint and plain decals are mixed across them, and a
        // third layer with id 7 holds only an invisible paint decal.
        DecalComposition c = new DecalComposition(0, 0, Color.white);
        DecalData paint0 = new DecalData { libraryId = DecalData.PAINT }, paint1 = new DecalData { libraryId = DecalData.PAINT };
        DecalData a = new DecalData { libraryId = 4 }, b = new DecalData { libraryId = 5 };
        c.layers[0].decals.AddRange(new[] { paint0, a });
        c.layers[1].decals.AddRange(new[] { b, paint1 });
        c.layers.Add(new DecalLayer { id = 7 });
        c.layers[2].decals.Add(new DecalData { libraryId = DecalData.PAINT, visible = false });

        // Visible paint ends up in layer 0 and the other decals in layer 1, each in its original
        // order. The invisible paint is in no layer afterwards. The layers are renamed by
        // position: "Paint", "Decals", then "Decals_2".
        c.FixLayers();

        Assert.Equal(new[] { paint0, paint1 }, c.layers[0].decals);
        Assert.Equal(new[] { a, b }, c.layers[1].decals);
        Assert.Empty(c.layers[2].decals);
        Assert.Equal(new[] { "Paint", "Decals", "Decals_2" }, c.layers.ConvertAll(l => l.name));
        // Renaming keeps each layer's id, so a lookup by 7 still returns the third layer.
        Assert.Same(c.layers[2], c.GetLayerByIndex(7));
    }

    [Fact]
    public void LayersMoveAndDeleteWithUndoAndTheLastLayerIsNeverDeleted()
    {
        DecalLibraryList library = ScriptableObject.CreateInstance<DecalLibraryList>();
        library.list = new List<DecalLibraryItem> { new DecalLibraryItem() };
        DecalManager m = Make<DecalManager>("decals", d => d.library = library);
        // Two new layers are added above Paint and Decals as "Layer 2" and "Layer 3", and the
        // newest one becomes selected.
        m.CreateLayer();
        m.CreateLayer();
        Assert.Equal("Layer 3", m.SelectedLayer.name);

        // A step of 1 moves the selected layer one place toward the start of the list, so Layer 3
        // goes from index 3 to index 2.
        m.MoveLayer(m.SelectedLayer, 1);
        Assert.Equal(new[] { "Paint", "Decals", "Layer 3", "Layer 2" }, m.composition.layers.Select(l => l.name));
        // After a deletion the last layer in the list becomes selected.
        m.DeleteLayer(m.SelectedLayer);
        Assert.Equal(new[] { "Paint", "Decals", "Layer 2" }, m.composition.layers.Select(l => l.name));
        Assert.Equal("Layer 2", m.SelectedLayer.name); // the top layer
        // Undo puts the deleted layer back in its old place. The selection follows the layer id,
        // so Layer 2 stays selected.
        m.Undo();
        Assert.Equal(new[] { "Paint", "Decals", "Layer 3", "Layer 2" }, m.composition.layers.Select(l => l.name));
        Assert.Equal("Layer 2", m.SelectedLayer.name); // kept by id

        // The loop runs over a copy because the list shrinks as layers are deleted. The final
        // delete, of Layer 2, is refused, so one layer always remains.
        foreach (DecalLayer layer in m.composition.layers.ToList()) m.DeleteLayer(layer);
        Assert.Equal("Layer 2", Assert.Single(m.composition.layers).name);
    }

    [Fact]
    public void NewLiveriesAreFreeWhileSlotsLastThenCostMoreEachAndADeletionShiftsTheLaterIds()
    {
        // A new profile on the local server still has free custom-skin slots, so any new livery
        // costs 0.
        MakeGlobals(ServerType.Local);
        Globals.Profile = new UserProfile();
        StoreSectionList store = ScriptableObject.CreateInstance<StoreSectionList>();
        Assert.Equal(0, store.NewLiveryCost(3));
        // With no free slots left, the cost rises with the argument: 1000, 1500 and 2200 for 0, 1
        // and 2.
        Globals.Profile.remainingCustomSkins = 0;
        Assert.Equal(new[] { 1000, 1500, 2200 }, new[] { 0, 1, 2 }.Select(store.NewLiveryCost));

        LiveryService service = Make<LiveryService>("liveries");
        // The two type-0 ids differ by one, and the type-1 id is a million above the first type-0
        // id. The name suffixes count across all liveries, not per type.
        int[] ids = { service.AddNewLivery(0, 0), service.AddNewLivery(0, 0), service.AddNewLivery(1, 0) };
        Assert.Equal(new[] { 2001, 2002, 1002001 }, ids);
        Assert.Equal(new[] { "Livery", "Livery_2", "Livery_3" }, ids.Select(id => service.GetLivery(id).name));

        // The profile still holds two liveries after the next single deletion, so this call
        // removed nothing.
        service.DeleteLivery(1); // a store livery: not the player's to delete
        // Deleting 2001 shifts the later type-0 livery down: the old 2002 becomes 2001 and keeps
        // its name "Livery_2", and 2002 no longer exists.
        service.DeleteLivery(2001);
        Assert.Equal("Livery_2", service.GetLivery(2001).name);
        Assert.False(service.Exists(2002));
        Assert.Equal(2, Globals.Profile.userLiveries.Count);
    }

    [Fact]
    public void BikeStatsFillTheirBarsOverTheirRangesInRowOrder()
    {
        // The panel is built by hand. It has one inactive row template whose label text and bar
        // image are set into private fields by name, and the same range of 0.5 to 1.5 for all five
        // stats.
        UIBikeStats stats = Make<UIBikeStats>("stats", s =>
        {
            GameObject row = new GameObject("stat");
            row.transform.SetParent(s.transform);
            row.SetActive(false);
            UIBikeStat stat = row.AddComponent<UIBikeStat>();
            foreach (string part in new[] { "label", "bar" })
            {
                GameObject go = new GameObject(part);
                go.transform.SetParent(row.transform);
                EngineHost.Set(stat, part, part == "bar" ? go.AddComponent<Image>() : (Component)go.AddComponent<TMPro.TextMeshProUGUI>());
            }
            EngineHost.Set(s, "_template", stat);
            foreach (string range in new[] { "_engineRange", "_speedRange", "_brakeRange", "_handlingRange", "_shieldRange" })
                EngineHost.Set(s, range, new Vector2(0.5f, 1.5f));
        });
        // With no bike, only the template stays under the panel.
        stats.Init(null);
        Assert.Equal(1, stats.transform.childCount);

        BikeSettingsData bike = ScriptableObject.CreateInstance<BikeSettingsData>();
        bike.enginePowerMultiplier = 1.25f;
        bike.handlingMultiplier = 0.75f;
        bike.shieldMultiplier = 2f;
        // With a bike, five rows appear in a fixed order. Each bar fills to (value - 0.5) / 1.0:
        // engine 1.25 gives 0.75, handling 0.75 gives 0.25, shield 2 stops at 1, and speed and
        // brakes keep defaults that give 0.5.
        stats.Init(bike);
        var rows = Enumerable.Range(0, 5).Select(i => stats.transform.GetChild(i).GetComponent<UIBikeStat>()).ToList();
        Assert.Equal(new[] { "Engine", "Speed", "Handling", "Brakes", "Shield" }, rows.Select(r => ((TMPro.TextMeshProUGUI)EngineHost.Get(r, "label")).text));
        Assert.Equal(new[] { 0.75f, 0.5f, 0.25f, 0.5f, 1f }, rows.Select(r => ((Image)EngineHost.Get(r, "bar")).fillAmount));
    }
}
