/*
 * Tests platform start-up, telemetry, the analytics singleton and the user-agent provider, mostly
 * by starting the game through GameRun and matching lines in the captured log. Several tests skip
 * the full start and drive one piece on its own: PlatformLoader with an empty context,
 * PlatformInstaller in a bare DiContainer, or a lone TelemetryModel. GameRun swaps the static
 * console and Unity statics, so these tests rely on the assembly-wide setting that turns off
 * parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Analytics.Model;
using BeatGames.Analytics;
using BeatSaber.Analytics.Gameplay;
using BeatSaber.AppInit;
using BeatSaber.FeatureFlags;
using BeatSaber.GraphQL;
using BGLib.AppFlow.Initialization;
using BGLib.Polyglot;
using OculusStudios.MetaNetworking.Utils;
using OculusStudios.Platform.Core;
using OSCE.Analytics;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Zenject;

public class PlatformTests
{
    [Fact]
    public void PlatformStartsSendsTelemetryWithItsTokenTicksAndIsDisposedWithItsContainer()
    {
        using var game = new GameRun().Start("--fpfc");
        var platform = game.Resolve<IPlatform>();
        // The token is read back so each telemetry line can be matched against the exact token the
        // platform returns.
        var accessToken = platform.user.GetXPlatformAccessTokenAsync(false).Result;

        Assert.Contains("[Steam][I] Signed in", game.log);
        Assert.Contains("[Analytics] Graph API base URL: http://localhost/graph", game.log);
        foreach (var eventName in new[] { "platform_loaded", "async_loaders_loaded", "async_installers_loaded" })
        {
            // Doubled braces in the interpolated string become literal braces in the pattern. Each
            // event line must carry a whole-number duration_ms followed by the same access token.
            Assert.Matches($"\\[Analytics\\] {eventName} {{\"duration_ms\":\\d+}} \\(access token {accessToken}, user agent Unity", game.log);
        }
        Assert.Contains("[Steam][V] Ticking", game.log);
        Assert.Equal("http://localhost/graphql", ((FeatureFlagService)game.Resolve<IFeatureFlagService>()).graphQLClientProvider.endpoint);
        // The platform must be in the container's disposable list. That is why disposing the
        // container just below is expected to log the shutdown.
        Assert.Contains((IDisposable)platform, game.Resolve<List<IDisposable>>());
        game.context.Container.Dispose();
        Assert.Contains("[Steam][I] Shut down", game.log);
    }

    [Fact]
    public void ASecondStartReusesTheAnalyticsManager()
    {
        AnalyticsManager first;
        using (new GameRun().Start("--fpfc"))
        {
            // The instance is read inside the first run and then compared inside a second,
            // separate run. Getting the same object shows it outlives a GameRun.
            first = AnalyticsManager.Instance;
        }
        using (new GameRun().Start("--fpfc"))
        {
            Assert.Same(first, AnalyticsManager.Instance);
        }
    }

    [Fact]
    public void APlatformFailureIsLoggedAndQuits()
    {
        using var game = new GameRun();
        var quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        // With a new, empty context and container, the load is expected to fail, log the fatal
        // message and raise Application.quitting. Wait pumps frames until the load task finishes.
        GameRun.Wait(new PlatformLoader().LoadAsync(new AsyncSceneContext(), new DiContainer(), default));
        // Application.quitting is static, so the handler is removed here; otherwise later tests
        // would keep setting this closure.
        Application.quitting -= onQuit;

        Assert.True(quit);
        Assert.Contains("Not being able to initialize the platform is a fatal error, quitting.", game.log);
    }

    /// <summary>
    /// The first row asks for mocks and passes no AnalyticsManager, the second asks for live
    /// services and passes one. In both rows IAnalyticsModel is expected to be NoAnalyticsModel.
    /// </summary>
    [Theory]
    [InlineData(true, false, typeof(MockFeatureFlagService), typeof(NoopGameplayEventsDispatcher), typeof(MockPlatformAdditionalContentModel), typeof(MockBeatmapDataAssetFileModel))]
    [InlineData(false, true, typeof(FeatureFlagService), typeof(GameplayEventsDispatcher), typeof(SteamPlatformAdditionalContentModel), typeof(SteamBeatmapDataAssetFileModel))]
    public void PlatformInstallerBindsMockOrLiveServicesAndTicksThePlatform(bool useMock, bool withAnalytics, Type featureFlags, Type gameplayEvents, Type additionalContent, Type beatmapDataAssets)
    {
        using var game = new GameRun();
        var platform = new StandInPlatform(new PlatformInitParams { appId = "test", logger = new PlatformLogger("Test") });
        var installer = new PlatformInstaller(new PlatformInstaller.Arguments(useMock, withAnalytics ? new AnalyticsManager() : null, platform, new MockPlatformAdditionalContentModelInitialDataSO(), 1, new GraphQLClientProviderInstallerSO()));
        var container = new DiContainer();
        // Inject fills the installer's injected members before it binds. ResolveRoots then builds
        // the bound roots, and Tick drives the tickables, which produces the platform's Ticking
        // line under its "Test" logger name.
        container.Inject(installer);
        installer.InstallBindings();
        container.ResolveRoots();
        container.Tick();

        Assert.IsType(featureFlags, container.Resolve<IFeatureFlagService>());
        Assert.IsType(gameplayEvents, container.Resolve<IGameplayEventsDispatcher>());
        Assert.NotNull(container.Resolve(additionalContent, null, false));
        Assert.NotNull(container.Resolve(beatmapDataAssets, null, false));
        Assert.IsType<NoAnalyticsModel>(container.Resolve<IAnalyticsModel>());
        Assert.Contains("[Test][V] Ticking", game.log);
    }

    [Fact]
    public void TelemetryKeepsEventsUntilItHasADispatcher()
    {
        using var game = new GameRun();
        var telemetry = new TelemetryModel();
        // An event sent before any dispatcher exists must not reach the log yet.
        telemetry.SendAppLoadingEvent("early_event", 5);
        Assert.DoesNotContain("[Analytics] early_event", game.log);

        // Setting the dispatcher is expected to flush the held event with its original 5 ms
        // duration and the dispatcher's token.
        telemetry.SetEventDispatcher(new AnalyticsEventsDispatcher(new AnalyticsManager(), "token"));
        Assert.Contains("[Analytics] early_event {\"duration_ms\":5} (access token token", game.log);
    }

    [Fact]
    public void UserAgentFollowsTheSelectedLanguageUntilTheUpdaterIsDisposed()
    {
        using var game = new GameRun();
        var deviceModel = SystemInfo.deviceModel;
        // The device model is changed only for the start and restored right after. "Rig (A)" is
        // expected to become "Rig _A_" in the user agent, with one sanitizing warning.
        SystemInfo.deviceModel = "Rig (A)";
        game.Start("--fpfc");
        SystemInfo.deviceModel = deviceModel;
        var userAgentProvider = game.Resolve<IMetaApiUserAgentProvider>();
        var localization = game.Resolve<LocalizationModel>();
        int Warnings() => Regex.Matches(game.log, "Sanitized reserved characters").Count;

        Assert.EndsWith("; Rig _A_)", userAgentProvider.userAgent);
        Assert.Contains(" - device: 'Rig (A)' -> 'Rig _A_'", game.log);
        Assert.Equal(1, Warnings());
        localization.SelectedLanguage = Language.French;
        // Selecting French adds "fr" to the user agent through the localization model alone.
        Assert.EndsWith("; Rig _A_; fr)", userAgentProvider.userAgent);
        // Calling SetLocale directly sanitizes the device name again, so the warning count rises
        // from 1 to 2.
        game.Resolve<MetaApiUserAgentProvider>().SetLocale("fr");
        Assert.Equal(2, Warnings());
        var request = new UnityWebRequest("http://localhost/");
        userAgentProvider.SetHeader(request);
        Assert.Equal(userAgentProvider.userAgent, request.GetRequestHeader("X-APIX-User-Agent"));

        // Once the container is disposed, the later switch to German must not reach the provider,
        // and the agent keeps ending in "fr".
        game.context.Container.Dispose();
        localization.SelectedLanguage = Language.German;
        Assert.EndsWith("; fr)", userAgentProvider.userAgent);
    }
}
