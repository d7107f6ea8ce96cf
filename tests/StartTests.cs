/*
 * Tests the start sequence: the scenes left open, the order of start-up steps in the log, and
 * which first scene a set of arguments and an XR runtime file lead to. Each case starts the game
 * through GameRun. Ordering is checked by finding where each expected message first appears in the
 * captured log.
 */
using System.IO;
using System.Linq;
using HMRendering;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void LauncherLoadsTheInitSceneUnloadsItselfAndRegistersTheInitScene()
    {
        using var game = new GameRun().Start("--fpfc");

        // Unity's scene list holds only AppInit, so the launcher scene has unloaded itself while
        // the scenes manager still lists AppInit first.
        Assert.Equal("AppInit", SceneManager.GetSceneAt(0).name);
        Assert.Equal(1, SceneManager.sceneCount);
        Assert.StartsWith("AppInit > ", game.openScenes);
        Assert.Contains("[GameScenesManager] Registered externally loaded scene AppInit", game.log);
    }

    [Fact]
    public void AppInitRunsTheStartInOrderAndSendsBothDurations()
    {
        using var game = new GameRun().Start("--fpfc");

        var steps = new[]
        {
            "Installing scene installers: AppStaticSettingsInstaller, FileStorageInstaller, TelemetryModelInstaller, LocalLeaderboardsInstaller, AppInitInstaller",
            "Pre-initializing BeatSaberInit", "Running Sync loaders: MainSettingsAsyncLoader", "Running PreInstall loaders: PlatformLoader",
            "Loading before install: PlayerDataAsyncLoader", "Running AfterAssetLoading loaders: MetaRemoteAssetsLoader",
            "Installing installers: MainSettingsInstaller, PlatformInstaller, MetaRemoteAssetsInstaller, PlayerDataAsyncLoader, LocalLeaderboardsAsyncLoader, CustomLevelsSettingsAsyncInstaller, BeatmapCharacteristicAsyncInstaller, BeatSaberInit",
            "[MainSystemInit] Installing bindings", "Resolving", "Registered externally loaded scene AppInit",
            $"async_loaders_loaded: {game.context.telemetryLoadersDurationMS} ms", $"async_installers_loaded: {game.context.telemetryInstallersDurationMS} ms",
            "[SettingsApplicator] Applied settings", "Replace with ShaderWarmup", "Replace with Menu"
        };
        // IndexOf finds the first occurrence of each step, and -1 means the step is missing. The
        // positions must already be ascending, which forces the log to follow this exact order.
        var positions = steps.Select(step => game.log.IndexOf(step)).ToList();
        Assert.DoesNotContain(-1, positions);
        Assert.Equal(positions.OrderBy(position => position), positions);
    }

    [Theory]
    [InlineData(false, "", "AppInit > StartupError", "Replace with StartupError")]
    [InlineData(false, "--fpfc --customSettings --asymmetricStereoBloomOffsets", "AppInit > Menu", "Replace with ShaderWarmup")]
    [InlineData(true, "", "AppInit > Menu", "Replace with HealthWarning")]
    [InlineData(false, "--editor", "AppInit > BeatmapEditor", "Push BeatmapEditor")]
    [InlineData(false, "--editor --runCommand X", "AppInit", "[Terminal] Running: X")]
    [InlineData(true, "--fpfc --runCommand X", "AppInit", "[Terminal] Running: X")]
    public void CommandLineAndRuntimePickTheFirstDestination(bool withRuntime, string arguments, string openScenes, string shown)
    {
        using var game = new GameRun();
        if (withRuntime)
        {
            game.Write("runtime.json", "{\"runtime\": {\"name\": \"Test Runtime\"}}");
            // XR_RUNTIME_JSON points at the runtime file written above; GameRun clears it on each
            // construction.
            System.Environment.SetEnvironmentVariable("XR_RUNTIME_JSON", Path.Combine(game.dataPath, "runtime.json"));
        }
        game.Start(arguments.Split(' ', System.StringSplitOptions.RemoveEmptyEntries));

        Assert.Equal(openScenes, game.openScenes);
        Assert.Contains(shown, game.log);
        // The health warning must appear only when there are no arguments and a runtime file
        // exists.
        Assert.Equal(arguments == "" && withRuntime, game.log.Contains("HealthWarning"));
        var error = game.Resolve<StartupErrorScenesTransitionSetupData>().sceneSetupData.OfType<StartupErrorSceneSetupData>().SingleOrDefault();
        // The missing OpenXR subtitle must be set exactly when the run ends on StartupError.
        // Otherwise error is null and the comparison gives false.
        Assert.Equal(openScenes.EndsWith("StartupError"), error?.subtitleLocalizationKey == BeatSaberInit.kMissingOpenXRRuntimeErrorSubtitle);
        // Both flags are static and are expected to follow their command-line options.
        Assert.Equal(arguments.Contains("--customSettings"), SettingsManager.skipValidation);
        Assert.Equal(arguments.Contains("--asymmetricStereoBloomOffsets"), BloomPrePassRendererSO.useAsymmetricStereoBloomOffsets);
    }
}
