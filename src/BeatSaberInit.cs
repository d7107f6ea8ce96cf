/*
 * Drives app start-up. PreInitializeAsync parses the command line and may pick a starting
 * destination. InstallBindings then registers the parse result, the version, the settings and the
 * platform services. RepeatableSetupAsync reports loader timing and initializes the main system,
 * and TransitionToNextSceneAsync lets the destination controller load the scenes. InstallBindings
 * reads commandLineArguments and _initialDestinationController, which only PreInitializeAsync
 * sets, so that method has to run first.
 */
using System.Linq;
using System.Threading.Tasks;
using AdditionalContentModel.Interfaces;
using BeatSaber.Destinations;
using BeatSaber.Haptics;
using BeatSaber.Localization;
using BGLib.AppFlow.Initialization;
using BGLib.DotnetExtension.CommandLine;
using BGLib.UnityExtension;
using Analytics.Model;
using BeatmapCore;
using BeatSaber.Init;
using HMRendering;
using Networking;
using Networking.NetworkPlayerEntitlementsChecker;
using Rendering;
using UnityEngine;
using Zenject;

public class BeatSaberInit : AppInit
{
    [SerializeField]
    private MainSystemInit _mainSystemInit;

    [SerializeField]
    private SettingsApplicatorSO _questSettingsApplicator;

    [SerializeField]
    private SettingsApplicatorSO _standaloneSettingsApplicator;

    /// <summary>
    /// Always resolves to the standalone applicator, so the main system, the container binding and
    /// injection all get this same instance.
    /// </summary>
    private SettingsApplicatorSO settingsApplicator => _standaloneSettingsApplicator;

    private InitialDestinationController _initialDestinationController;

    [Inject]
    private readonly TelemetryModel _telemetryModel;
    
    private const string kInBuildGameVersion = "InBuildGameVersion";

    [LocalizationKey]
    public const string kMissingOpenXRRuntimeErrorTitle = "TITLE_MISSING_OPEN_XR_RUNTIME_ERROR";

    [LocalizationKey]
    public const string kMissingOpenXRRuntimeErrorSubtitle = "LABEL_MISSING_OPEN_XR_RUNTIME_ERROR";
    
    private CommandLineParserResult commandLineArguments;

    protected override Task RepeatableSetupAsync()
    {
        // Reports the durations the async scene context measured for its loaders and installers
        // phases.
        _telemetryModel.SendAppLoadingEvent("async_loaders_loaded", asyncSceneContext.telemetryLoadersDurationMS);
        _telemetryModel.SendAppLoadingEvent("async_installers_loaded", asyncSceneContext.telemetryInstallersDurationMS);

        _mainSystemInit.Init(settingsApplicator);

        return Task.CompletedTask;
    }

    protected override Task PreInitializeAsync(DiContainer container)
    {
        var commandLineArgs = CustomizableEnvironmentCommandLineArgsProvider.GetCommandLineArgs();
        var programArgumentOptions = InitArguments.kProgramArgumentOptions.ToArray();
        commandLineArguments = CommandLineParser.ParseCommandLine(commandLineArgs, programArgumentOptions);
        
        // The static flag is set here, before any bindings exist, so later settings handling
        // already sees validation turned off.
        if (commandLineArguments.Contains("--customSettings")) {
            SettingsManager.skipValidation = true;
        }
        
        BloomPrePassRendererSO.useAsymmetricStereoBloomOffsets = commandLineArguments.Contains(InitArguments.kAsymmetricStereoBloomOffsetsOption);
        
        // Kept in a field because InstallBindings reads its initialDestination and
        // TransitionToNextSceneAsync hands scene loading to it.
        _initialDestinationController = container.Resolve<InitialDestinationController>();
        var destination = EvaluateTargetDestination();
        if (destination is not null)
        {
            _initialDestinationController.SetTargetDestination(destination);
        }

        return Task.CompletedTask;
    }

    protected override async Task TransitionToNextSceneAsync()
    {
        await _initialDestinationController.InitializeScenesAsync();
    }

    /// <summary>
    /// Checks run in this order: a missing OpenXR runtime wins unless FPFC or editor mode is on;
    /// run-command or FPFC leads to gameplay, with run-command taking precedence; then editor mode;
    /// otherwise null, which leaves the controller's target unset. Example: with FPFC and editor
    /// mode both set and no runtime, the error check is skipped and FPFC yields GamePlayEntry, so
    /// editor mode is ignored.
    /// </summary>
    private Destination EvaluateTargetDestination()
    {
        bool isRunCommandExecutionModeActive = commandLineArguments.Contains(InitArguments.kRunCommandOption);
        bool isBeatmapEditorLaunchModeActive = commandLineArguments.Contains(InitArguments.kEditorModeOption);
        
        bool isGameplayRelatedModeActive = isRunCommandExecutionModeActive;
        bool isFPFCModeActive = commandLineArguments.Contains(InitArguments.kFPFCOption);
        
        if (string.IsNullOrEmpty(UnityEngine.XR.OpenXR.OpenXRRuntime.name) && !isFPFCModeActive && !isBeatmapEditorLaunchModeActive)
        {
            return new Destination(
                DestinationTarget.GenericErrorScene,
                destinationParameters: null,
                new[] { kMissingOpenXRRuntimeErrorTitle, kMissingOpenXRRuntimeErrorSubtitle }
            );
        }
        
        isGameplayRelatedModeActive |= isFPFCModeActive;
        if (isGameplayRelatedModeActive) {
            var destinationTarget = isRunCommandExecutionModeActive ? DestinationTarget.RunCommand : DestinationTarget.GamePlayEntry;
            
            // Only the run-command path carries arguments, and they are built from that option's
            // values in the parsed command line.
            var destinationArguments = isRunCommandExecutionModeActive ? InitArguments.kRunCommandOption.ToDestinationArguments(commandLineArguments) : null;
            return new Destination(destinationTarget, destinationParameters: null, destinationArguments);
        }

        if (isBeatmapEditorLaunchModeActive)
            return new Destination(DestinationTarget.BeatmapEditor);

        return null;
    }

    public override void InstallBindings()
    {
        // Shares the parse result that PreInitializeAsync produced.
        Container.Bind<CommandLineParserResult>().FromInstance(commandLineArguments).AsSingle();

        // The content version is converted to a string once, here, and registered under the
        // kInBuildGameVersion identifier.
        Container.Bind<string>().WithId(kInBuildGameVersion).FromInstance(GameVersionProvider.GetContentVersion().ToString()).NonLazy();
        Container.BindInterfacesAndSelfTo<GameVersionProvider>().FromNew().AsSingle().NonLazy();
        
        Container.Bind<IExperimentModel>().To<NoExperimentModel>().AsSingle();

        Container.Bind<SafeAreaRectChecker.InitData>().FromInstance(new SafeAreaRectChecker.InitData(reserveHeightAtCenterBottom: false)).AsSingle();

        Container.BindInterfacesAndSelfTo<UnsupportedAdvancedHapticsPlayer>().AsSingle();

        Container.QueueForInject(_mainSystemInit);

        Container.Bind<SettingsApplicatorSO>().FromInstance(settingsApplicator).AsSingle();
        Container.QueueForInject(settingsApplicator);
        Container.BindInterfacesAndSelfTo<InitialDestinationResolver>().AsSingle();

        // The main system adds its own bindings and receives the controller's initial destination.
        _mainSystemInit.InstallBindings(Container, _initialDestinationController.initialDestination);
    }
}
