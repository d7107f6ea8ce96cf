using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BeatSaber.Destinations;
using UnityEngine;
using Xunit;
using Zenject;
using static AppInitScenesTransitionSetupData;

/// <summary>
/// Each test gets its own GameRun started with "--fpfc", and Dispose deletes its data folder and
/// restores the console, so no seeded model or log carries over.
/// </summary>
public sealed class DestinationTests : IDisposable
{
    private readonly GameRun _game = new GameRun().Start("--fpfc");

    public DestinationTests()
    {
        // Only Level1 gets level data, so Level2 is found but fails to load, which is the
        // multiplayer error row in DestinationErrorsThrow.
        _game.Resolve<BeatmapLevelsModel>().levels.AddRange(new[] { new BeatmapLevel("Level1"), new BeatmapLevel("Level2") });
        _game.Resolve<BeatmapLevelsModel>().levelData["Level1"] = "data";
        // The environment type "Normal" is the key the mission test looks the override up by.
        _game.Resolve<EnvironmentsListModel>().environmentInfos.Add(new EnvironmentInfoSO { serializedName = "Env1", environmentType = "Normal" });
        _game.Resolve<ColorSchemesSettings>().colorSchemes.Add(new ColorScheme("Scheme1"));
        _game.Resolve<MissionObjectiveTypeCollection>().objectiveTypes.Add("Score");
    }

    public void Dispose() => _game.Dispose();

    /// <summary>
    /// Always overrides environment and colour scheme and sets one Score objective of 1000; the
    /// defaults name the seeded Level1 and Env1, so passing "Unknown" triggers the not-found
    /// errors.
    /// </summary>
    private static Destination Level(DestinationTarget target, bool shouldLoadMenu, string levelId = "Level1", string environment = "Env1")
    {
        var environmentOverride = new GameplayEnvironmentOverride { overrideEnvironment = true, environment = environment, overrideColorScheme = true, colorScheme = "Scheme1" };
        var objectives = new[] { new MissionObjectiveParameters { type = "Score", referenceValue = 1000 } };
        return new Destination(target, new MissionDestinationParameters { beatmapKey = new BeatmapKey { levelId = levelId }, environmentOverride = environmentOverride, objectives = objectives }) { shouldLoadMenu = shouldLoadMenu };
    }

    /// <summary>
    /// Frames run until the task completes, so the returned task is finished and Wait or GetResult
    /// only surfaces its result or exception.
    /// </summary>
    private Task Go(Destination destination)
    {
        var controller = _game.Resolve<InitialDestinationController>();
        controller.SetTargetDestination(destination);
        var task = controller.InitializeScenesAsync();
        GameHost.RunFrames(() => task.IsCompleted);
        return task;
    }

    /// <summary>
    /// With the menu loaded, a cleared level closes in 1.3 s and an incomplete one in 0.35 s;
    /// without the menu the level is replaced by itself.
    /// </summary>
    [Theory]
    [InlineData(true, LevelCompletionResults.LevelEndStateType.Cleared, "AppInit > Menu", "Closed StandardLevel (1.3 s)")]
    [InlineData(true, LevelCompletionResults.LevelEndStateType.Incomplete, "AppInit > Menu", "Closed StandardLevel (0.35 s)")]
    [InlineData(false, LevelCompletionResults.LevelEndStateType.Cleared, "AppInit > StandardLevel", "Closed StandardLevel (0.35 s)\n[GameScenesManager] Replace with StandardLevel")]
    public void StandardLevelOpensOverTheMenuAndFinishesBackToIt(bool shouldLoadMenu, LevelCompletionResults.LevelEndStateType endState, string openAfterFinish, string finishLog)
    {
        // With shouldLoadMenu the level is pushed over Menu; without it the level replaces the
        // menu.
        Go(Level(DestinationTarget.StandardLevel, shouldLoadMenu)).Wait();
        Assert.Equal(shouldLoadMenu ? "AppInit > Menu > StandardLevel" : "AppInit > StandardLevel", _game.openScenes);
        Assert.Single(_game.Resolve<StandardLevelScenesTransitionSetupData>().sceneSetupData.OfType<PlayerSpecificSettings>());

        _game.Resolve<StandardLevelScenesTransitionSetupData>().Finish(new LevelCompletionResults(endState));
        Assert.Equal(openAfterFinish, _game.openScenes);
        // Carriage returns are stripped so the multi-line expected text matches whatever newline
        // the log uses.
        Assert.Contains(finishLog, _game.log.Replace("\r", ""));

        // A second Finish closes nothing when the menu was loaded (1 close in total), but closes
        // the replacement level when it was not (2 closes).
        _game.Resolve<StandardLevelScenesTransitionSetupData>().Finish(new LevelCompletionResults(endState));
        Assert.Equal(shouldLoadMenu ? 1 : 2, _game.log.Split("Closed StandardLevel").Length - 1);
    }

    [Theory]
    [InlineData(DestinationTarget.MissionLevel, true, "AppInit > Menu > MissionLevel", "AppInit > Menu")]
    [InlineData(DestinationTarget.Tutorial, true, "AppInit > Menu > Tutorial", "AppInit > Menu")]
    [InlineData(DestinationTarget.Tutorial, false, "AppInit > Tutorial", "AppInit > Tutorial")]
    [InlineData(DestinationTarget.Credits, true, "AppInit > Menu > Credits", "AppInit > Menu")]
    public void MissionTutorialAndCreditsFinishBackToTheMenu(DestinationTarget target, bool shouldLoadMenu, string openScenes, string openAfterFinish)
    {
        Go(Level(target, shouldLoadMenu)).Wait();
        Assert.Equal(openScenes, _game.openScenes);

        // The default arm covers Credits, the only other target in the rows.
        Action finish = target switch
        {
            DestinationTarget.MissionLevel => () => _game.Resolve<MissionLevelScenesTransitionSetupData>().Finish(new MissionCompletionResults()),
            DestinationTarget.Tutorial => () => _game.Resolve<TutorialScenesTransitionSetupData>().Finish(TutorialScenesTransitionSetupData.TutorialEndStateType.Completed),
            _ => () => _game.Resolve<CreditsScenesTransitionSetupData>().Finish()
        };
        finish();
        Assert.Equal(openAfterFinish, _game.openScenes);
        // Only the Tutorial row runs without the menu, so the message appears exactly when
        // shouldLoadMenu is false.
        Assert.Equal(!shouldLoadMenu, _game.log.Contains("Menu was not loaded and the tutorial finished. Nothing will happen."));
    }

    [Fact]
    public void MissionGetsTheEnvironmentColourSchemeAndObjectives()
    {
        Go(Level(DestinationTarget.MissionLevel, false)).Wait();

        var sceneSetupData = _game.Resolve<MissionLevelScenesTransitionSetupData>().sceneSetupData;
        Assert.Equal("Env1", sceneSetupData.OfType<OverrideEnvironmentSettings>().Single().environmentInfosByType["Normal"].serializedName);
        Assert.Equal("Scheme1", sceneSetupData.OfType<ColorScheme>().Single().colorSchemeId);
        Assert.Equal(("Score", 1000), sceneSetupData.OfType<MissionObjective[]>().Single().Select(objective => (objective.type, objective.referenceValue)).Single());
    }

    [Theory]
    [InlineData(0, "Beatmap level 'Unknown' not found")]
    [InlineData(1, "Environment 'Unknown' not found")]
    [InlineData(2, "Could not load beatmap level: Level2, 1: No data for level 'Level2'")]
    [InlineData(3, "Could not push multiplayer scenes with success")]
    [InlineData(4, "It was expected that Startup Error had 2 string arguments, but 1 was found.")]
    [InlineData(5, "Could not find terminal runner for transition to LaunchTerminalStartup")]
    public void DestinationErrorsThrow(int errorCase, string message)
    {
        // No multiplayer scenes makes the push fail (row 3), and a null terminal runner makes the
        // LaunchTerminalStartup lookup fail (row 5).
        _game.Resolve<MultiplayerLevelScenesTransitionSetupData>().With("_scenes", Array.Empty<string>());
        typeof(InitialDestinationResolver).GetField("_terminalRunner", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_game.Resolve<InitialDestinationResolver>(), null);
        // Row 4 passes one string argument where StartupError needs two.
        var destination = errorCase switch
        {
            0 => Level(DestinationTarget.StandardLevel, true, levelId: "Unknown"),
            1 => Level(DestinationTarget.StandardLevel, true, environment: "Unknown"),
            2 => Level(DestinationTarget.MultiplayerLevel, false, levelId: "Level2"),
            3 => Level(DestinationTarget.MultiplayerLevel, false),
            4 => new Destination(DestinationTarget.StartupError, null, new[] { "TITLE" }),
            _ => new Destination(DestinationTarget.LaunchTerminalStartup, null, new[] { "X" })
        };

        // GetResult rethrows the task's own exception instead of an AggregateException, so its
        // Message compares directly.
        Assert.Equal(message, Assert.ThrowsAny<Exception>(() => Go(destination).GetAwaiter().GetResult()).Message);
    }

    [Fact]
    public void MenuReloadSkipsTheHealthWarning()
    {
        // A child container with a ReloadMenu start type and its own resolver; ResolveRoots
        // creates that resolver.
        var container = new DiContainer(_game.context.Container);
        container.Bind<AppInitSceneSetupData>().FromInstance(new AppInitSceneSetupData(AppInitOverrideStartType.ReloadMenu));
        container.BindInterfacesAndSelfTo<InitialDestinationResolver>().AsSingle();
        container.ResolveRoots();

        // The health warning is requested, yet the reload start type must skip it.
        Go(new Destination(DestinationTarget.MainMenu) { shouldLoadHealthWarning = true }).Wait();
        Assert.Equal("AppInit > Menu", _game.openScenes);
        Assert.DoesNotContain("HealthWarning", _game.log);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HealthWarningCanQuitOrRestartTheGame(bool quit)
    {
        var controller = _game.Resolve<InitialDestinationController>();
        controller.SetTargetDestination(new Destination(DestinationTarget.MainMenu) { shouldLoadHealthWarning = true });
        var task = controller.InitializeScenesAsync();
        // Read before any frames run; the start is then waiting on this setup data's task, which
        // is failed on purpose.
        var healthWarning = _game.Resolve<GameScenesManager>().currentScenesContainer.Resolve<ScenesTransitionSetupData>().sceneSetupData.OfType<HealthWarningSceneSetupData>().Single();
        healthWarning.taskCompletionSource.SetException(quit ? new AppQuitRequestedException() : new AppRestartRequestedException());
        GameRun.Wait(task);

        // Quitting fades out and quits with HealthWarning still open; restarting reopens AppInit
        // once with a None override start type.
        Assert.Equal(quit, _game.log.Contains("[FadeInOutController] Faded out\n[Application] Quit"));
        Assert.Equal(quit ? "AppInit > HealthWarning" : "AppInit > AppInit", _game.openScenes);
        Assert.Equal(quit ? 0 : 1, _game.Resolve<AppInitScenesTransitionSetupData>().sceneSetupData.OfType<AppInitSceneSetupData>().Count(data => data.appInitOverrideStartType == AppInitOverrideStartType.None));
    }
}
