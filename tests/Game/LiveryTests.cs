using Livery;
using UnityEngine;
using VRacer.DataModel;
using Xunit;

public class LiveryTests : GameTest
{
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

        skin.ReadSharedLivery(Zipper.CompressStringToBase64(sent.ToJSON()));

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
        skin.ReadSharedLivery(Composition(1, 2, Color.red).Zipped());
        Assert.Equal(2, skin.selectedVariations[1]);
        Assert.Equal(Color.red, Assert.Single(skin.SharedLivery.list).mainColor);

        skin.selectedLiveries[0] = 5;
        skin.ReadSharedLivery("not base64!");
        Assert.Null(skin.SharedLivery);
        Assert.Equal(5, skin.selectedLiveries[0]);
        skin.ReadSharedLivery(Composition(1, 2, Color.red).Zipped());
        skin.ReadSharedLivery("");
        Assert.Null(skin.SharedLivery);
    }

    [Fact]
    public void FixLayersGathersVisiblePaintInLayerZeroAndMovesDecalsAboveIt()
    {
        DecalComposition c = new DecalComposition(0, 0, Color.white);
        DecalData paint0 = new DecalData { libraryId = DecalData.PAINT }, paint1 = new DecalData { libraryId = DecalData.PAINT };
        DecalData a = new DecalData { libraryId = 4 }, b = new DecalData { libraryId = 5 };
        c.layers[0].decals.AddRange(new[] { paint0, a });
        c.layers[1].decals.AddRange(new[] { b, paint1 });
        c.layers.Add(new DecalLayer { id = 7 });
        c.layers[2].decals.Add(new DecalData { libraryId = DecalData.PAINT, visible = false });

        c.FixLayers();

        Assert.Equal(new[] { paint0, paint1 }, c.layers[0].decals);
        Assert.Equal(new[] { a, b }, c.layers[1].decals);
        Assert.Empty(c.layers[2].decals);
        Assert.Equal(new[] { "Paint", "Decals", "Decals_2" }, c.layers.ConvertAll(l => l.name));
        Assert.Same(c.layers[2], c.GetLayerByIndex(7));
    }
}
