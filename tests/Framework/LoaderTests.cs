/*
 * Tests FileLoader and AssetLocator with files written under the test's data path. The constructor
 * registers a "data" path whose exe value goes through "$appPersistentData", so "$data/..."
 * resolves in two steps to the test folder. FileLoader requests answer through callbacks in a
 * later frame and report failures through a separate error callback. AssetLoader reads local paths
 * at once but fetches URLs later.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class LoaderTests : GameTest
{
    readonly string _folder;
    readonly FileLoader _loader;

    /// <summary>"$data" is a folder of the test's data path, named through another token.</summary>
    public LoaderTests()
    {
        _folder = Path.Combine(DataPath, "files");
        Directory.CreateDirectory(_folder);
        Make<AssetLocator>("locator", l => l.paths = new[]
        {
            new AssetLocator.PathFinder { name = "data", inEditor = "/editor", exe = "$appPersistentData/files" }
        });
        _loader = Make<FileLoader>("loader");
    }

    [Fact]
    public void StringAndByteFilesAreLoadedFromADollarPathInALaterFrame()
    {
        File.WriteAllText(Path.Combine(_folder, "hello.txt"), "héllo");
        File.WriteAllBytes(Path.Combine(_folder, "data.bin"), new byte[] { 1, 2, 3 });
        string text = null;
        byte[] bytes = null;

        // Request ids are consecutive. Neither callback fires inside the request call itself.
        int first = _loader.RequestStringFile("$data/hello.txt", (id, s) => text = s, null);
        int second = _loader.RequestByteFile("$data/data.bin", (id, b) => bytes = b, null);

        Assert.Equal(first + 1, second);
        Assert.Null(text);
        Assert.True(RunUntil(() => text != null && bytes != null));
        Assert.Equal("héllo", text);
        Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
        Assert.False(_loader.enabled); // idle once nothing is left to load
    }

    [Fact]
    public void PathsResolveThroughNestedTokensAndGetTheFileProtocolOnRequest()
    {
        string file = Path.Combine(_folder, "a.png").Replace('\\', '/');

        Assert.Equal(file, AssetLocator.ResolvePath("$data/a.png"));
        Assert.Equal("file://" + file, AssetLocator.ResolvePath("$data/a.png", true));
        Assert.Equal("http://host/$other", AssetLocator.ResolvePath("http://host/$other", true));
    }

    [Fact]
    public void AMissingFileCallsTheErrorCallbackOnly()
    {
        string error = null;
        bool success = false;

        // Only the error callback runs. It gets the request id and a message ending in the file
        // URL, and the loader also logs an error.
        int id = _loader.RequestStringFile("$data/missing.txt", (i, s) => success = true, (i, e) => error = i + ":" + e);

        Assert.True(RunUntil(() => error != null));
        Assert.False(success);
        Assert.StartsWith(id + ":", error);
        Assert.EndsWith(" at file://" + Path.Combine(_folder, "missing.txt"), error);
        Assert.Contains(EngineHost.Errors, e => e.Contains("missing.txt"));
    }

    [Fact]
    public void TheSimulatedBandwidthHoldsADownloadHalfToAllOfItsDelay()
    {
        File.WriteAllText(Path.Combine(_folder, "slow.txt"), "slow");
        // With a 1 s delay, the text shows up between half and all of the delay after the request
        // finished. It is absent at 0.45 s and present by 1.15 s.
        _loader.bandWidthDelay = 1f;
        string text = null;

        _loader.RequestStringFile("$data/slow.txt", (id, s) => text = s, null);
        Assert.True(EngineHost.WaitForWebRequests(5));

        EngineHost.RunSeconds(0.45f);
        Assert.Null(text);
        EngineHost.RunSeconds(0.7f);
        Assert.Equal("slow", text);
    }

    [Fact]
    public void TheAssetLoaderReadsLocalStringsAtOnceAndUrlsLater()
    {
        File.WriteAllText(Path.Combine(_folder, "now.txt"), "now");
        AssetLoader assets = Make<AssetLoader>("assets");
        object now = null, later = null, missing = "";
        int laterId = -2;

        Assert.Equal(-1, assets.LoadString(Path.Combine(_folder, "now.txt"), (o, id) => now = o));
        Assert.Equal(-1, assets.LoadString(Path.Combine(_folder, "none.txt"), (o, id) => missing = o));
        int requested = assets.LoadString("file://" + Path.Combine(_folder, "now.txt"), (o, id) => { later = o; laterId = id; });
        // A missing local image also returns -1, but unlike the string call its callback does not
        // run at once.
        Assert.Equal(-1, assets.LoadImage(Path.Combine(_folder, "none.png"), (o, id) => later = "called"));

        Assert.Equal("now", now);
        Assert.Null(missing);
        Assert.Null(later);
        Assert.True(RunUntil(() => later != null));
        Assert.Equal("now", later);
        Assert.Equal(requested, laterId);
    }
}
