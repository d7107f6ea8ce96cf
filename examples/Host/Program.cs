// The host plays the engine, the player and the renderer for the game's start (see README.md): it builds the
// launcher and "AppInit" scenes as their scene files would, runs frames and completes the health-warning and
// warm-up tasks, until the first destination's scenes are open or the application quits.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BeatSaber.AppInit;
using BeatSaber.GraphQL;
using BGLib.AppFlow.Initialization;
using BGLib.MetaRemoteAssets;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using Zenject;
using Debug = UnityEngine.Debug;

/// <summary>
/// Runs the start in-process. Main sets the paths, Start builds the launcher scene and runs frames,
/// and PlayScenes stands in for the player between frames. Static state ties these steps together:
/// quitRequested, and a context looked up again on each access.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// Each frame advances the player loop by 1/90 s, about 11.1 ms, so 90 frames make one
    /// simulated second.
    /// </summary>
    private const float kFrameDuration = 1f / 90f;
    /// <summary>
    /// Measured in wall-clock time by RunFrames, not in simulated frame time.
    /// </summary>
    private static readonly TimeSpan s_timeout = TimeSpan.FromSeconds(30);

    /// <summary>
    /// The static constructor runs before the first use of any GameHost member, so the quit handler
    /// is hooked before Main starts a run.
    /// </summary>
    static GameHost()
    {
        Application.quitting += () => quitRequested = true;
    }

    public static bool quitRequested { get; private set; }

    public static int Main()
    {
        // PERSISTENT_DATA_PATH overrides the data folder when it is set; otherwise the current
        // value is kept.
        Application.persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Application.persistentDataPath;
        var remoteAssetsUrl = Environment.GetEnvironmentVariable("REMOTE_ASSETS_URL") ?? new Uri(Path.Combine(AppContext.BaseDirectory, "RemoteAssets")).AbsoluteUri;
        var context = Start(remoteAssetsUrl);
        if (context.HasInstalled)
        {
            var gameScenesManager = context.Container.Resolve<GameScenesManager>();
            Debug.Log("[Host] Open scenes: " + string.Join(" > ", gameScenesManager.openScenes));
            // Startup error setup data exists only when the first destination failed; with no
            // transition setup data the loop has nothing to visit.
            foreach (var error in gameScenesManager.currentScenesContainer.TryResolve<ScenesTransitionSetupData>()?.sceneSetupData.OfType<StartupErrorSceneSetupData>() ?? Enumerable.Empty<StartupErrorSceneSetupData>())
            {
                Debug.Log($"[Host] The startup error scene shows {error.titleLocalizationKey} / {error.subtitleLocalizationKey}");
            }
            // The container is disposed only after the open scenes and errors have been read from
            // it.
            context.Container.Dispose();
        }
        // Exit code 0 means the application quit or initialization finished without throwing; a
        // faulted or unfinished initializeTask gives 1.
        return quitRequested || context.initializeTask.IsCompletedSuccessfully ? 0 : 1;
    }

    /// <summary>
    /// Starts the game from the launcher scene and gives the init scene's context once the start is over.
    /// </summary>
    public static AsyncSceneContext Start(string remoteAssetsUrl)
    {
        // Clears any scenes from an earlier Start, so each run begins empty. The loop ends only
        // because each unload lowers sceneCount.
        while (SceneManager.sceneCount > 0)
        {
            SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(0));
        }
        // Resets the flag so a quit from an earlier run does not end this run at once.
        quitRequested = false;
        // Creates the data folder before any loader reads or writes files under it.
        Directory.CreateDirectory(Application.persistentDataPath);
        SceneManager.CreateScene("Launcher");
        new GameObject("GameLoader").AddComponent<GameLoader>();
        // Pairs GameLoader's init scene label with BuildInitScene, so the init scene is built in
        // code with the URL passed to Start.
        Addressables.RegisterScene(GameLoader.kInitSceneAssetLabel, () => BuildInitScene(remoteAssetsUrl));
        // Four characteristic names are registered under the key that the beatmap characteristic
        // installer loads.
        Addressables.RegisterAsset("AllBeatmapCharacteristicsCollection", new BeatmapCharacteristicCollectionSO { serializedNames = new[] { "Standard", "OneSaber", "NoArrows", "Lightshow" } });
        // The context is looked up again each frame. The null checks cover frames before the init
        // scene exists and before Start has assigned initializeTask. A faulted task also counts as
        // complete.
        RunFrames(() => quitRequested || context?.initializeTask?.IsCompleted == true);
        return context;
    }

    /// <summary>
    /// Returns null until the init scene's GameObject with its AsyncSceneContext has been created.
    /// </summary>
    public static AsyncSceneContext context => UnityEngine.Object.FindFirstObjectByType<AsyncSceneContext>();

    /// <summary>
    /// Each pass runs one player-loop frame, completes any pending scene tasks, then yields the
    /// thread for 1 ms. It throws after 30 seconds of wall time if isDone never turns true.
    /// </summary>
    public static void RunFrames(Func<bool> isDone)
    {
        var stopwatch = Stopwatch.StartNew();
        while (!isDone())
        {
            if (stopwatch.Elapsed > s_timeout)
            {
                throw new TimeoutException("The start did not end");
            }
            PlayerLoop.RunFrame(kFrameDuration);
            PlayScenes();
            Thread.Sleep(1);
        }
    }

    /// <summary>
    /// What the health-warning and shader warm-up scenes do: complete their task.
    /// </summary>
    private static void PlayScenes()
    {
        var initContext = context;
        // GameScenesManager can be resolved only after the container has installed, so before then
        // setupData is null and no scene is played.
        var setupData = initContext?.HasInstalled == true ? initContext.Container.Resolve<GameScenesManager>().currentScenesContainer.TryResolve<ScenesTransitionSetupData>() : null;
        foreach (var sceneSetupData in setupData?.sceneSetupData ?? Array.Empty<object>())
        {
            // Only the health warning and shader warm-up setup data carry a task to complete; any
            // other setup data gives no task.
            var (task, done) = sceneSetupData switch
            {
                HealthWarningSceneSetupData healthWarning => (healthWarning.taskCompletionSource, "The player has read the health warning"),
                ShaderWarmupSceneSetupData shaderWarmup => (shaderWarmup.taskCompletionSource, "Shaders warmed up"),
                _ => (null, null)
            };
            // Completing only unfinished tasks means each one is logged and completed once, even
            // though this runs every frame.
            if (task?.Task.IsCompleted == false)
            {
                Debug.Log("[Host] " + done);
                task.SetResult(true);
            }
        }
    }

    /// <summary>
    /// Builds the init scene as its scene file would. Each With call names a serialized field and
    /// the value it gets.
    /// </summary>
    private static void BuildInitScene(string remoteAssetsUrl)
    {
        var gameObject = new GameObject("AppInit");
        // One network config is shared by the main settings loader and the remote assets loader.
        // Its base URL for remote assets is the one passed to Start.
        var networkConfig = new NetworkConfigSO().With("_graphQLUrl", "http://localhost/graphql").With("_graphApiBaseUrl", "http://localhost/graph")
            .With("_graphAppId", 1UL).With("_graphAccessToken", "host-app-token").With("_masterServerHostName", "localhost").With("_masterServerPort", 2328)
            .With("_remoteAssetsBaseUrl", remoteAssetsUrl);
        var mainSettingsLoader = gameObject.AddComponent<MainSettingsAsyncLoader>().With("_networkConfig", networkConfig);
        var platformLoader = gameObject.AddComponent<PlatformLoader>().With("_appIdentification", new AppIdentificationSO { appId = "host-app" })
            .With("_mainSettingsAsyncLoader", mainSettingsLoader).With("_achievementIdsModel", new AchievementIdsModelSO())
            .With("_mockPlatformAdditionalContentModelInitialData", new MockPlatformAdditionalContentModelInitialDataSO())
            .With("_graphQLClientProviderInstaller", new GraphQLClientProviderInstallerSO());
        // AsyncSceneContext installs these first, in this order, before AppInit is
        // pre-initialized.
        var sceneInstallers = new MonoInstaller[]
        {
            gameObject.AddComponent<AppStaticSettingsInstaller>().With("_appStaticSettings", new AppStaticSettingsSO { enableCustomLevels = true }),
            gameObject.AddComponent<FileStorageInstaller>(),
            gameObject.AddComponent<TelemetryModelInstaller>(),
            gameObject.AddComponent<LocalLeaderboardsInstaller>().With("_localLeaderboardsSettings", new LocalLeaderboardsSettingsSO()),
            gameObject.AddComponent<AppInitInstaller>()
        };
        // Their pre-install loads run in this order, between the PreInstall and AfterAssetLoading
        // loaders.
        var asyncInstallers = new AsyncInstaller[]
        {
            gameObject.AddComponent<PlayerDataAsyncLoader>(), gameObject.AddComponent<LocalLeaderboardsAsyncLoader>(),
            gameObject.AddComponent<CustomLevelsSettingsAsyncInstaller>(), gameObject.AddComponent<BeatmapCharacteristicAsyncInstaller>()
        };
        // Each scene set opens one scene, named after its setup data.
        var scenesTransitionSetupData = typeof(ScenesTransitionSetupData).Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(ScenesTransitionSetupData)))
            .Select(type => ((ScenesTransitionSetupData)Activator.CreateInstance(type)).With("_scenes", new[] { type.Name.Replace("ScenesTransitionSetupData", "") })).ToArray();
        // Every scene set built above goes to MainSystemInit. For example, a type named
        // MainMenuScenesTransitionSetupData opens the scene "MainMenu".
        var mainSystemInit = gameObject.AddComponent<MainSystemInit>().With("_scenesTransitionSetupData", scenesTransitionSetupData);
        var appInit = gameObject.AddComponent<BeatSaberInit>().With("_mainSystemInit", mainSystemInit)
            .With("_standaloneSettingsApplicator", new SettingsApplicatorSO()).With("_questSettingsApplicator", new SettingsApplicatorSO());
        // The context is added last, once every component it refers to exists. The loaders run
        // grouped by their synchronization step, and in this array's order within a step.
        gameObject.AddComponent<AsyncSceneContext>().With("_monoInstallers", sceneInstallers).With("_appInit", appInit).With("_asyncInstallers", asyncInstallers)
            .With("_asyncLoaders", new AsyncLoader[] { mainSettingsLoader, platformLoader, gameObject.AddComponent<MetaRemoteAssetsLoader>().With("_networkConfig", networkConfig) });
    }
}
