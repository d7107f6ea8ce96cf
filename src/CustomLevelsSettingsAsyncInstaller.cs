/*
 * Decides before installation whether custom levels are enabled, then binds that decision along
 * with the file-system and streaming-assets level providers. The flag starts from the static
 * settings and, when it is true, stays true only if at least one provider reports levels
 * available.
 */
using System.Threading.Tasks;
using BGLib.AppFlow.Initialization;
using Zenject;
using System.Linq;

public class CustomLevelsSettingsAsyncInstaller : AsyncInstaller
{
    private readonly FileSystemCustomLevelProvider _fileSystemCustomLevelProvider = new FileSystemCustomLevelProvider();
    private readonly StreamingAssetsCustomLevelProvider _streamingAssetsCustomLevelProvider = new StreamingAssetsCustomLevelProvider();

    private bool _customLevelsEnabled;

    protected override async Task LoadResourcesBeforeInstallAsync(IInstallerRegistry registry, DiContainer container)
    {
        var appStaticSettings = container.Resolve<AppStaticSettingsSO>();
        _customLevelsEnabled = appStaticSettings.enableCustomLevels;
        if (appStaticSettings.enableCustomLevels)
        {
            // Both availability checks run concurrently; for example, results of false and true
            // still enable custom levels.
            var results = await Task.WhenAll(_fileSystemCustomLevelProvider.AreCustomLevelsAvailableAsync(), _streamingAssetsCustomLevelProvider.AreCustomLevelsAvailableAsync());
            _customLevelsEnabled = results.Any(x => x);
        }
    }

    public override void InstallBindings()
    {
        Container.Bind<CustomLevelsSettings>().FromInstance(new CustomLevelsSettings(_customLevelsEnabled)).AsSingle();
        // Two bindings to the same interface, so resolving a list of providers yields both.
        Container.Bind<ICustomLevelProvider>().FromInstance(_fileSystemCustomLevelProvider);
        Container.Bind<ICustomLevelProvider>().FromInstance(_streamingAssetsCustomLevelProvider);
    }
}
