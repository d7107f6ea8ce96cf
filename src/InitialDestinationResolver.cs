/*
 * Turns the controller's initial destination into scene transitions when the app starts. It can
 * first show a health-warning scene and a shader-warmup scene, then opens the target stage through
 * the scene manager. If earlier scenes were shown, the target replaces them; otherwise it is
 * pushed. When the destination asks for the menu as well, the menu is opened first and the level,
 * tutorial, credits or mission is pushed on top. Finish handlers later pop back to that menu. A
 * quit or restart request thrown during the sequence is caught and turned into an application quit
 * or a fresh app-init load.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeatSaber.Destinations;
using UnityEngine;
using Zenject;

/// <summary>
/// Generate and push scenes containers given the initial destination.
/// </summary>
public class InitialDestinationResolver : IInitializable, IInitialDestinationResolver
{
    /// <summary>
    /// Optional binding; when nothing is bound the default start type is None, so
    /// ShouldGoDirectlyToMenu returns false and the health warning is not skipped on that account.
    /// </summary>
    [InjectOptional] readonly AppInitScenesTransitionSetupData.AppInitSceneSetupData _appInitSceneSetupData =
        new AppInitScenesTransitionSetupData.AppInitSceneSetupData(
            AppInitScenesTransitionSetupData.AppInitOverrideStartType.None);

    [Inject] readonly BeatmapLevelsModel _beatmapLevelsModel;
    [Inject] readonly InitialDestinationController _controller;
    [Inject] readonly GameScenesManager _gameScenesManager;
    [Inject] readonly EnvironmentsListModel _environmentsListModel;
    [Inject] readonly AudioClipAsyncLoader _audioClipAsyncLoader;
    [Inject] readonly SettingsManager _settingsManager;
    [Inject] readonly BeatmapDataLoader _beatmapDataLoader;
    [Inject] readonly PlayerDataFileModel _playerDataFileModel;
    [Inject] readonly BeatmapLevelsEntitlementModel _beatmapLevelsEntitlementModel;
    [Inject] readonly ColorSchemesSettings _colorSchemesSettings;
    [Inject] readonly PlayerDataModel _playerDataModel;
    [Inject] readonly MissionObjectiveTypeCollection _missionObjectiveTypeCollection;
    /// <summary>
    /// Both optional fields may be null; only the terminal runner is null-checked, and only in the
    /// LaunchTerminalStartup case.
    /// </summary>
    [InjectOptional] readonly RecordingToolManager _recordingToolManager;
    [InjectOptional] readonly TerminalController _terminalRunner;
    [Inject] readonly AppInitScenesTransitionSetupData _appInitScenesTransitionSetupData;
    [Inject] readonly StandardLevelScenesTransitionSetupData _standardLevelScenesTransitionSetupData;
    [Inject] readonly MultiplayerLevelScenesTransitionSetupData _multiplayerLevelScenesTransitionSetupData;
    [Inject] readonly MissionLevelScenesTransitionSetupData _missionLevelScenesTransitionSetupData;
    [Inject] readonly TutorialScenesTransitionSetupData _tutorialScenesTransitionSetupData;
    [Inject] readonly CreditsScenesTransitionSetupData _creditsScenesTransitionSetupData;
    [Inject] readonly HealthWarningScenesTransitionSetupData _healthWarningScenesTransitionSetupData;
    [Inject] readonly ShaderWarmupScenesTransitionSetupData _shaderWarmupScenesTransitionSetupData;
    [Inject] readonly MenuScenesTransitionSetupData _menuScenesTransitionSetupData;
    [Inject] readonly StartupErrorScenesTransitionSetupData _startupErrorScenesTransitionSetupData;
    [Inject] readonly BeatmapEditorScenesTransitionSetupData _beatmapEditorScenesTransitionSetupData;

    /// <summary>
    /// Written at the start of each run and read later by the tutorial and standard-level finish
    /// handlers, which fire after InitializeScenesAsync has returned.
    /// </summary>
    Destination _lastDestination;

    public void Initialize()
    {
        // Registers this instance as the controller's resolver; InitializeScenesAsync is public
        // and no method of this class calls it.
        _controller.SetDestinationResolver(this);
    }

    public async Task InitializeScenesAsync()
    {
        try
        {
            // Unsubscribing first means a repeated run cannot stack duplicate finish handlers,
            // which would pop scenes more than once per finish; removing a handler that was never
            // added does nothing.
            ClearPreviousState();

            var targetDestination = _controller.initialDestination;
            // Stored before any await, so a finish handler always sees the destination of the
            // current run.
            _lastDestination = targetDestination;
            var hasLoadedPriorScenes = false;
            // The health warning is skipped when the app-init override is ReloadMenu, even if the
            // destination requests it.
            if (targetDestination.shouldLoadHealthWarning && !ShouldGoDirectlyToMenu())
            {
                await PresentHealthWarningAsync();
                hasLoadedPriorScenes = true;
            }

            // Each prior scene replaces whatever is open; for example, with both steps active the
            // warning is replaced by the warmup and the warmup by the target, because
            // hasLoadedPriorScenes becomes shouldReplace.
            if (targetDestination.stage.RequiresShaderWarmup())
            {
                await PresentShaderWarmUpAsync();
                hasLoadedPriorScenes = true;
            }

            await GoToTargetDestinationAsync(targetDestination, hasLoadedPriorScenes);
        }
        catch (AppQuitRequestedException)
        {
            // Resolves the fader from the current scenes container so the screen goes black at
            // once before quitting.
            _gameScenesManager.currentScenesContainer.Resolve<FadeInOutController>().FadeOutInstant();
            Application.Quit();
        }
        catch (AppRestartRequestedException)
        {
            // Resets the app-init data to defaults, then clears every scene and opens app init
            // with a 0.35 second fade.
            _appInitScenesTransitionSetupData.InitAsDefault();

            _gameScenesManager.ClearAndOpenScenes(_appInitScenesTransitionSetupData, 0.35f, null, null, true);
        }
    }

    void ClearPreviousState()
    {
        _standardLevelScenesTransitionSetupData.didFinishEvent -= HandleStandardLevelSetupDataFinishEvent;
        _tutorialScenesTransitionSetupData.didFinishEvent -= HandleTutorialSceneDidFinish;
        _creditsScenesTransitionSetupData.didFinishEvent -= HandleCreditsSceneDidFinish;
        _missionLevelScenesTransitionSetupData.didFinishEvent -= HandleMissionSceneDidFinish;
    }

    async Task GoToTargetDestinationAsync(Destination targetDestination, bool shouldReplace)
    {
        // The editor case always pushes and the startup-error case always replaces; only the other
        // stages honour shouldReplace.
        switch (targetDestination.stage)
        {
            case DestinationTarget.MainMenu:
                await GoToMainMenuAsync(shouldReplace);
                return;
            case DestinationTarget.BeatmapEditor:
                await GoToBeatmapEditorAsync(targetDestination.beatmapEditorDestinationParameters);
                return;
            case DestinationTarget.StartupError:
                await GoToStartupErrorAsync(targetDestination);
                return;
            case DestinationTarget.StandardLevel:
                await GoToStandardLevelAsync(targetDestination, shouldReplace);
                return;
            case DestinationTarget.LaunchTerminalStartup:
                if (_terminalRunner == null)
                {
                    throw new InvalidOperationException("Could not find terminal runner for transition to LaunchTerminalStartup");
                }
                // Only the first argument is passed on; no scene transition happens in this case.
                _terminalRunner.HandleLaunchParameters(targetDestination.arguments[0]);
                return;
            case DestinationTarget.Tutorial:
                await GoToTutorialAsync(targetDestination, shouldReplace);
                return;
            case DestinationTarget.Credits:
                await GoToCreditsAsync(targetDestination, shouldReplace);
                return;
            case DestinationTarget.MultiplayerLevel:
                await GoToMultiplayerLevelAsync(targetDestination, shouldReplace);
                return;
            case DestinationTarget.MissionLevel:
                await GoToMissionLevelAsync(targetDestination, shouldReplace);
                return;
            default:
                // An unknown stage throws an exception that neither catch clause in
                // InitializeScenesAsync handles, so it fails the returned task.
                throw new ArgumentOutOfRangeException($"Unexpected stage {targetDestination.stage}");
        }
    }

    /// <summary>
    /// Awaits a one-millisecond timer, so the push that follows starts in a later continuation
    /// instead of running straight after the menu transition.
    /// </summary>
    static Task DelaySmallAmountOfTime()
    {
        return Task.Delay(1);
    }

    async Task GoToStandardLevelAsync(Destination targetDestination, bool shouldReplace)
    {
        var transition = _standardLevelScenesTransitionSetupData;
        // The setup data and its finish handler are prepared before any scene loads, so a failed
        // level lookup throws before the menu is opened.
        InitializeStandardLevelSetupData(transition, targetDestination);

        // Opens the menu first, replacing or pushing, and then always pushes the level above it; a
        // later pop then leaves the menu showing.
        if (targetDestination.shouldLoadMenu)
        {
            await GoToMainMenuAsync(shouldReplace);
            await DelaySmallAmountOfTime();
            shouldReplace = false;
        }

        if (shouldReplace)
        {
            await _gameScenesManager.ReplaceScenesAsync(transition);
        }
        else
        {
            await _gameScenesManager.PushScenesAsync(transition);
        }
    }

    async Task GoToMissionLevelAsync(Destination targetDestination, bool shouldReplace)
    {
        var transition = _missionLevelScenesTransitionSetupData;

        var levelStartParameters = targetDestination.levelStartParameters;
        // A missing value is replaced with a default instance whose flags are false and whose
        // playmode is None.
        var additionalInformation = targetDestination.gameplayAdditionalInformation ?? new GameplayAdditionalInformation(null, false, false, PlaymodeOptions.None);

        PrepareParametersForLevelSetupData(levelStartParameters, out var beatmapLevelKey, out var beatmapLevel,
            out var playerSpecificSettings, out var overrideEnvironmentSettings, out var playerOverrideColorScheme, out var environmentOverride);

        var missionDestinationParameters = targetDestination.missionDestinationParameters;
        // A null parameters object yields an empty objectives array; otherwise each objective is
        // converted through the injected type collection.
        var missionObjectives = missionDestinationParameters?.objectives.Select(objective => objective.ToMissionObjective(_missionObjectiveTypeCollection)).ToArray() ?? Array.Empty<MissionObjective>();

        transition.Init(
            string.Empty,
            ref beatmapLevelKey,
            beatmapLevel,
            overrideEnvironmentSettings,
            missionObjectives,
            playerOverrideColorScheme,
            false,
            levelStartParameters.gameplayModifiers,
            playerSpecificSettings,
            _environmentsListModel,
            _audioClipAsyncLoader,
            _settingsManager,
            additionalInformation,
            _beatmapDataLoader,
            string.Empty,
            _beatmapLevelsModel,
            null
        );

        if (targetDestination.shouldLoadMenu)
        {
            // The mission handler only pops scenes, so it is attached only when a menu lies
            // underneath.
            transition.didFinishEvent += HandleMissionSceneDidFinish;
            await GoToMainMenuAsync(shouldReplace);
            await DelaySmallAmountOfTime();
            shouldReplace = false;
        }

        if (shouldReplace)
        {
            await _gameScenesManager.ReplaceScenesAsync(transition);
        }
        else
        {
            await _gameScenesManager.PushScenesAsync(transition);
        }
    }

    void HandleMissionSceneDidFinish(MissionLevelScenesTransitionSetupData setupData, MissionCompletionResults missionCompletionResults)
    {
        // Each handler removes itself first, so one subscription answers exactly one finish.
        setupData.didFinishEvent -= HandleMissionSceneDidFinish;

        _gameScenesManager.PopScenes();
    }

    async Task GoToStartupErrorAsync(Destination targetDestination)
    {
        // The first argument and the second argument become the two values of the error setup
        // data; any other count throws.
        if (targetDestination.arguments.Length != 2)
        {
            throw new InvalidOperationException($"It was expected that Startup Error had 2 string arguments, but {targetDestination.arguments.Length} was found.");
        }

        var transition = _startupErrorScenesTransitionSetupData;
        transition.Init(new StartupErrorSceneSetupData(targetDestination.arguments[0], targetDestination.arguments[1]));

        // Always replaces, whether or not earlier scenes were shown.
        await _gameScenesManager.ReplaceScenesAsync(transition);
    }

    async Task GoToTutorialAsync(Destination targetDestination, bool shouldReplace)
    {
        var transition = _tutorialScenesTransitionSetupData;
        transition.Init(_playerDataModel.playerData.playerSpecificSettings, targetDestination.gameplayAdditionalInformation ?? new GameplayAdditionalInformation(null, false, false, PlaymodeOptions.None));
        // Unlike credits and missions, the tutorial handler is attached unconditionally; the
        // handler itself checks whether a menu was loaded.
        transition.didFinishEvent += HandleTutorialSceneDidFinish;

        if (targetDestination.shouldLoadMenu)
        {
            await GoToMainMenuAsync(shouldReplace);
            await DelaySmallAmountOfTime();
            shouldReplace = false;
        }

        if (shouldReplace)
        {
            await _gameScenesManager.ReplaceScenesAsync(transition);
        }
        else
        {
            await _gameScenesManager.PushScenesAsync(transition);
        }
    }

    void HandleTutorialSceneDidFinish(TutorialScenesTransitionSetupData setupData, TutorialScenesTransitionSetupData.TutorialEndStateType tutorialEndStateType)
    {
        setupData.didFinishEvent -= HandleTutorialSceneDidFinish;
        // A null destination is logged and ignored instead of thrown.
        if (_lastDestination == null)
        {
            Debug.LogError("Last destination was not set.");
            return;
        }

        // Without a menu underneath the tutorial scenes stay open after finishing.
        if (!_lastDestination.shouldLoadMenu)
        {
            Debug.LogWarning("Menu was not loaded and the tutorial finished. Nothing will happen.");
            return;
        }

        _gameScenesManager.PopScenes();
    }

    async Task GoToCreditsAsync(Destination targetDestination, bool shouldReplace)
    {
        var transition = _creditsScenesTransitionSetupData;
        transition.Init();
        if (targetDestination.shouldLoadMenu)
        {
            // Subscribed only with a menu underneath, since the handler's sole action is to pop
            // back to it.
            transition.didFinishEvent += HandleCreditsSceneDidFinish;
            await GoToMainMenuAsync(shouldReplace);
            await DelaySmallAmountOfTime();
            shouldReplace = false;
        }

        if (shouldReplace)
        {
            await _gameScenesManager.ReplaceScenesAsync(transition);
        }
        else
        {
            await _gameScenesManager.PushScenesAsync(transition);
        }
    }

    void HandleCreditsSceneDidFinish(CreditsScenesTransitionSetupData setupData)
    {
        setupData.didFinishEvent -= HandleCreditsSceneDidFinish;

        _gameScenesManager.PopScenes();
    }

    async Task GoToMultiplayerLevelAsync(Destination targetDestination, bool shouldReplace)
    {
        // The menu is opened before the level data is loaded, so a load failure below surfaces
        // while the menu is already showing.
        if (targetDestination.shouldLoadMenu)
        {
            await GoToMainMenuAsync(shouldReplace);
            await DelaySmallAmountOfTime();
            shouldReplace = false;
        }

        var transition = _multiplayerLevelScenesTransitionSetupData;

        var levelStartParameters = targetDestination.levelStartParameters;

        var additionalInformation = targetDestination.gameplayAdditionalInformation ?? new GameplayAdditionalInformation(null, false, false, PlaymodeOptions.None);

		// The environment, colour-scheme and override outputs are discarded; this transition
		// receives none of them.
		PrepareParametersForLevelSetupData(levelStartParameters, out var beatmapLevelKey, out var beatmapLevel, out var playerSpecificSettings,
            out _, out _, out _);

        // The data version comes from the entitlement model and is then used to load the level
        // data; neither call can be cancelled.
        var levelDataVersion = await _beatmapLevelsEntitlementModel.GetLevelDataVersionAsync(beatmapLevelKey.levelId, CancellationToken.None);
        var loadBeatmapLevelDataResult = await _beatmapLevelsModel.LoadBeatmapLevelDataAsync(beatmapLevelKey.levelId, levelDataVersion, CancellationToken.None);
        if (loadBeatmapLevelDataResult.isError)
        {
            // A failed load throws with the key, version and error text; nothing here catches it.
            throw new Exception($"Could not load beatmap level: {beatmapLevelKey}, {levelDataVersion}: {loadBeatmapLevelDataResult.errorMessage}");
        }

        var beatmapLevelData = loadBeatmapLevelDataResult.beatmapLevelData;
        transition.Init(targetDestination.levelStartParameters.gameMode.ToString(), ref beatmapLevelKey, beatmapLevel, beatmapLevelData, null, levelStartParameters.gameplayModifiers,
            playerSpecificSettings, _environmentsListModel, levelStartParameters.practiceSettings,
            _audioClipAsyncLoader, _settingsManager, _beatmapDataLoader, additionalInformation);

        DiContainer container;
        if (shouldReplace)
        {
            container = await _gameScenesManager.ReplaceScenesAsync(transition);
        }
        else
        {
            container = await _gameScenesManager.PushScenesAsync(transition);
        }

        // A null container is treated as a failed transition; this is the only destination that
        // checks the returned container.
        if (container == null)
        {
            throw new InvalidOperationException("Could not push multiplayer scenes with success");
        }
    }

    async Task GoToBeatmapEditorAsync(BeatmapEditorDestinationParameters beatmapEditorDestinationParameters)
    {
        var transition = _beatmapEditorScenesTransitionSetupData;

        // A null parameter set is replaced by a default-constructed one before its fields are
        // read.
        var parameters = beatmapEditorDestinationParameters ?? new BeatmapEditorDestinationParameters();
        transition.Init(true, parameters.projectPath, parameters.ignoreTempFolder, parameters.startLevel);

        // Always pushes, even above a health-warning or warmup scene shown earlier.
        await _gameScenesManager.PushScenesAsync(transition);
    }

    async Task GoToMainMenuAsync(bool shouldReplace)
    {
        var transition = _menuScenesTransitionSetupData;
        transition.Init();

        if (shouldReplace)
        {
            await _gameScenesManager.ReplaceScenesAsync(transition);
        }
        else
        {
            await _gameScenesManager.PushScenesAsync(transition);
        }
    }

    async Task PresentShaderWarmUpAsync()
    {
        var transition = _shaderWarmupScenesTransitionSetupData;
        var sceneSetupData = new ShaderWarmupSceneSetupData();
        transition.Init(sceneSetupData);
        await _gameScenesManager.ReplaceScenesAsync(transition);
        // Returns only when the setup data's completion task finishes, not merely when the scene
        // has loaded.
        await sceneSetupData.taskCompletionSource.Task;
    }

    async Task PresentHealthWarningAsync()
    {
        var transition = _healthWarningScenesTransitionSetupData;
        var sceneSetupData = new HealthWarningSceneSetupData();
        transition.Init(sceneSetupData);
        await _gameScenesManager.ReplaceScenesAsync(transition);
        // Same pattern as the warmup: the method waits on the scene's own completion task before
        // the next step runs.
        await sceneSetupData.taskCompletionSource.Task;
    }

    void InitializeStandardLevelSetupData(StandardLevelScenesTransitionSetupData setupData, Destination targetDestination)
    {
        var levelStartParameters = targetDestination.levelStartParameters;
        var additionalInformation = targetDestination.gameplayAdditionalInformation ?? new GameplayAdditionalInformation(null, false, false, PlaymodeOptions.None);

        PrepareParametersForLevelSetupData(levelStartParameters, out var beatmapLevelKey, out var beatmapLevel,
            out var playerSpecificSettings, out var overrideEnvironmentSettings, out var playerOverrideColorScheme, out var environmentOverride);

        setupData.Init(
            levelStartParameters.gameMode.ToString(), ref beatmapLevelKey, beatmapLevel, overrideEnvironmentSettings,
            playerOverrideColorScheme, environmentOverride.overrideLightshowColors,
            levelStartParameters.gameplayModifiers,
            playerSpecificSettings, levelStartParameters.practiceSettings,
            _environmentsListModel, _audioClipAsyncLoader, _settingsManager,
            additionalInformation, _beatmapDataLoader, _beatmapLevelsEntitlementModel, _beatmapLevelsModel);
        // Attached on every standard-level start; ClearPreviousState removes it at the start of
        // the next run.
        setupData.didFinishEvent += HandleStandardLevelSetupDataFinishEvent;
    }

    void PrepareParametersForLevelSetupData(LevelStartDestinationParameters parameters,
        out BeatmapKey beatmapLevelKey, out BeatmapLevel beatmapLevel, out PlayerSpecificSettings playerSpecificSettings,
        out OverrideEnvironmentSettings overrideEnvironmentSettings, out ColorScheme playerOverrideColorScheme, out GameplayEnvironmentOverride environmentOverride)
    {
        // Shared by the standard, mission and multiplayer paths; each caller uses the outputs it
        // needs.
        beatmapLevelKey = parameters.beatmapKey;
        // A level id that the model cannot resolve throws immediately, before any transition is
        // initialized.
        beatmapLevel = _beatmapLevelsModel.GetBeatmapLevel(beatmapLevelKey.levelId) ?? throw new InvalidOperationException($"Beatmap level '{beatmapLevelKey.levelId}' not found");
        if (parameters.customPlayerSpecificSettings != null)
        {
            playerSpecificSettings = parameters.customPlayerSpecificSettings;
        }
        else
        {
            // Without custom settings, the player data file is loaded again and its stored
            // settings are used.
            var playerData = _playerDataFileModel.Load();
            playerSpecificSettings = playerData.playerSpecificSettings;
        }

        overrideEnvironmentSettings = null;
        environmentOverride = parameters.environmentOverride;
        // When an environment override is requested, the serialized name must resolve or the call
        // throws; the settings then hold that single environment under its own type.
        if (environmentOverride.overrideEnvironment)
        {
            var environmentSerializedName = environmentOverride.environment;
            var environmentInfoSO = _environmentsListModel.GetEnvironmentInfoBySerializedName(environmentSerializedName);
            if (environmentInfoSO == null)
            {
                throw new InvalidOperationException($"Environment '{environmentSerializedName}' not found");
            }

            overrideEnvironmentSettings = new OverrideEnvironmentSettings
            {
                overrideEnvironments = true
            };
            overrideEnvironmentSettings.SetEnvironmentInfoForType(environmentInfoSO.environmentType, environmentInfoSO);
        }

        playerOverrideColorScheme = null;
        // The scheme is looked up by id only when the override flag is set; otherwise it stays
        // null.
        if (environmentOverride.overrideColorScheme)
        {
            playerOverrideColorScheme = _colorSchemesSettings.GetColorSchemeForId(environmentOverride.colorScheme);
        }
    }

    void HandleStandardLevelSetupDataFinishEvent(StandardLevelScenesTransitionSetupData standardLevelScenesTransitionSetupData,
        LevelCompletionResults levelCompletionResults)
    {
        standardLevelScenesTransitionSetupData.didFinishEvent -= HandleStandardLevelSetupDataFinishEvent;

        // Throws when no destination was recorded or it lacks level parameters, after the handler
        // has already unsubscribed.
        if (_lastDestination?.levelStartParameters == null)
        {
            throw new InvalidOperationException("Finished level last level was not set properly.");
        }
        if (_lastDestination.shouldLoadMenu)
        {
            // Failed or Cleared levels pop with a 1.3 second fade; any other end state uses 0.35
            // seconds.
            var fadeDuration = (levelCompletionResults.levelEndStateType == LevelCompletionResults.LevelEndStateType.Failed ||
                levelCompletionResults.levelEndStateType == LevelCompletionResults.LevelEndStateType.Cleared) ?
                    1.3f : 0.35f;
            _gameScenesManager.PopScenes(fadeDuration);
        }
        else
        {
            // With no menu underneath, popping would leave nothing to show, so the same level
            // scenes are replaced and the level starts again, listening for its next finish.
            standardLevelScenesTransitionSetupData.didFinishEvent += HandleStandardLevelSetupDataFinishEvent;
            _gameScenesManager.ReplaceScenes(standardLevelScenesTransitionSetupData);
        }
    }

    bool ShouldGoDirectlyToMenu()
    {
        // True only for the ReloadMenu start type; every other value, including the default None,
        // gives false.
        return _appInitSceneSetupData.appInitOverrideStartType == AppInitScenesTransitionSetupData.AppInitOverrideStartType.ReloadMenu;
    }
}
