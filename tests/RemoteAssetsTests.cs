/*
 * Tests the remote-assets start: the catalog loaded from remoteAssetsUrl, the rewriting of web
 * requests and asset ids, a second start that skips reloading, and the fallback to cached assets
 * when the catalog cannot be loaded. Each test starts the game through GameRun and checks
 * Addressables state, the container's bool flag or the log.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BGLib.MetaRemoteAssets;
using BGLib.MetaRemoteAssets.Installers;
using OculusStudios.MetaNetworking.Utils;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.ResourceLocations;
using Xunit;

public class RemoteAssetsTests
{
    /// <summary>
    /// The flag is a plain bool bound under an id, so it is resolved by type and id rather than
    /// through a dedicated type.
    /// </summary>
    private static bool UseCachedRemoteAssets(GameRun game) => (bool)game.context.Container.Resolve(typeof(bool), MetaRemoteAssetsInstaller.kUseCachedRemoteAssetsId, false);

    [Fact]
    public void RemoteCatalogLoadsFirstAndItsRequestsCarryTheQueryAndUserAgent()
    {
        using var game = new GameRun();
        // A local locator is added before the start, so the first assertion shows the remote
        // catalog is placed ahead of it.
        Addressables.AddResourceLocator(new ResourceLocationMap("Local"));
        game.Start("--fpfc");

        Assert.Equal($"{game.remoteAssetsUrl}/catalog.json", Addressables.ResourceLocators.First().LocatorId);
        Assert.False(UseCachedRemoteAssets(game));
        var request = new UnityWebRequest(MetaRemoteAssetsManager.RemoteCatalogPath);
        var otherRequest = new UnityWebRequest("http://localhost/other");
        // Only the remote catalog request is expected to gain the query string and the user-agent
        // header. Any other URL stays unchanged and gets no header.
        Addressables.WebRequestOverride(request);
        Addressables.WebRequestOverride(otherRequest);
        Assert.Equal($"{game.remoteAssetsUrl}/catalog.json/?access_token=host-app-token&platform=steam&app_id=1&client_version=1.0.0", request.url);
        Assert.Equal(game.Resolve<IMetaApiUserAgentProvider>().userAgent, request.GetRequestHeader("X-APIX-User-Agent"));
        Assert.Equal("http://localhost/other", otherRequest.url);
        Assert.Null(otherRequest.GetRequestHeader("X-APIX-User-Agent"));
        // Internal ids are mapped under remoteAssetsUrl; for example, "levels/remote.bundle"
        // becomes "<remoteAssetsUrl>/levels/remote.bundle".
        Assert.Equal($"{game.remoteAssetsUrl}/levels/remote.bundle", Addressables.InternalIdTransformFunc(new ResourceLocationBase("RemoteLevels", "levels/remote.bundle")));
    }

    [Fact]
    public void AnAlreadyLoadedCatalogIsNotLoadedAgain()
    {
        // Two starts run in the same data folder. The catalog load is logged once, while the
        // cached-assets flag is logged on each start.
        using var game = new GameRun().Start("--fpfc").Start("--fpfc");

        Assert.Single(Regex.Matches(game.log, "Loaded content catalog"));
        Assert.Equal(2, Regex.Matches(game.log, "Use cached remote assets: False").Count);
    }

    [Fact]
    public void AFailedCatalogLoadTurnsToTheCachedAssets()
    {
        using var game = new GameRun();
        // catalog.json sits in the folder root, so "/missing" points at a location with no
        // catalog. The load fails, yet the game must still reach the Menu scene.
        game.remoteAssetsUrl += "/missing";
        game.Start("--fpfc");

        Assert.Contains("Failed to load cached remote catalog", game.log);
        Assert.True(UseCachedRemoteAssets(game));
        Assert.Equal("AppInit > Menu", game.openScenes);
    }
}
