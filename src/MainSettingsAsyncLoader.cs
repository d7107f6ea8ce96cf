/*
 * Loads saved settings during app initialization, chooses a network configuration, and registers
 * an installer that binds both. LoadInternalAsync first awaits CreateSettingsManagerAsync, which
 * reads settings through the container's IFileStorage for the current hardware category.
 * RegisterInstallers then reads the custom-server settings from that result, so the order matters.
 * When a custom environment is enabled, a CustomNetworkConfig built from the serialized config and
 * the user's host and port is used; otherwise the serialized config is used directly.
 * MainSettingsInstaller binds the settings manager, the chosen network config and a rendering
 * params applicator as singletons.
 */
using System.Threading;
using System.Threading.Tasks;
using BeatSaber.Settings;
using BGLib.AppFlow.Initialization;
using UnityEngine;
using Zenject;

public class MainSettingsAsyncLoader : AsyncLoader
{
    /// <summary>
    /// Set only by RegisterInstallers, so it stays null until loading has finished.
    /// </summary>
    public INetworkConfig networkConfig { get; private set; }

    public override SynchronizationStep synchronizationStep => SynchronizationStep.Sync;

    [SerializeField]
    private NetworkConfigSO _networkConfig;

    private SettingsManager _settingsManager;

    protected override async Task LoadInternalAsync(IInstallerRegistry registry,
                                                    DiContainer container,
                                                    CancellationToken cancellationToken)
    {
        _settingsManager = await CreateSettingsManagerAsync(container);
        // RegisterInstallers dereferences _settingsManager, so it has to run after the await
        // above.
        RegisterInstallers(registry);
    }

    private void RegisterInstallers(IInstallerRegistry registry)
    {
        var customServerSettings = _settingsManager.settings.customServer;
        if (customServerSettings.useCustomEnvironment)
        {
            // The host name is lowercased before any port is split off, so the logged host is
            // lowercase too.
            var lowerHostName = customServerSettings.hostName.ToLower();
            var masterServerPort = _networkConfig.masterServerPort;

            // For example, "host:2328" becomes host "host" and port 2328. If the text after the
            // colon does not parse, TryParse sets the port to 0 rather than keeping the default.
            if (lowerHostName.Contains(":"))
            {
                var parts = lowerHostName.Split(':');
                lowerHostName = parts[0];
                int.TryParse(parts[1], out masterServerPort);
            }

            var network = new CustomNetworkConfig(_networkConfig, lowerHostName, masterServerPort);
            Debug.LogWarning($"[{nameof(MainSystemInit)}] Custom Server Environment: {lowerHostName}:{masterServerPort}, {_networkConfig.serviceEnvironment.ToString()}");
            networkConfig = network;
        }
        else
        {
            Debug.Log($"[{nameof(MainSystemInit)}] Network Service Environment: {_networkConfig.serviceEnvironment.ToString()}");
            networkConfig = _networkConfig;
        }

        // The installer receives the same config that the networkConfig property exposes.
        registry.AddInstaller(new MainSettingsInstaller(_settingsManager, networkConfig));
    }

    internal static async Task<SettingsManager> CreateSettingsManagerAsync(DiContainer container)
    {
        var fileStorage = container.Resolve<IFileStorage>();
        var hardwareCategory = HardwareCategories.GetHardwareCategoryWithEditorOverride();
        // The settings are assigned after creation from the asynchronously loaded data.
        SettingsManager settingsManager = SettingsManager.CreateUninitialized();
        settingsManager.settings = await SettingsIO.LoadAsync(fileStorage, hardwareCategory);
        return settingsManager;
    }

    public class MainSettingsInstaller : Installer<MainSettingsInstaller>
    {
        private readonly SettingsManager _settingsManager;

        private readonly INetworkConfig _networkConfig;

        public MainSettingsInstaller(SettingsManager settingsManager, INetworkConfig networkConfig)
        {
            _settingsManager = settingsManager;
            _networkConfig = networkConfig;
        }

        public override void InstallBindings()
        {
            Container.Bind<SettingsManager>()
                .FromInstance(_settingsManager)
                .AsSingle();

            Container.BindInterfacesAndSelfTo<RenderingParamsSetupApplicator>()
               .AsSingle();

            Container.Bind<INetworkConfig>()
                .FromInstance(_networkConfig)
                .AsSingle();
        }
    }
}
