/*
 * Runs four scene installers into one bare DiContainer and checks how each binds: the settings
 * assets as the given instances, file storage only by its interface, and single shared telemetry
 * and leaderboards models. The assembly attribute below turns off parallel test runs for every
 * test class, because GameRun changes process-wide state.
 */
using Analytics.Model;
using UnityEngine;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SceneInstallersTests
{
    [Fact]
    public void SceneInstallersBindStaticSettingsStorageByInterfaceOneTelemetryModelAndLeaderboards()
    {
        var container = new DiContainer();
        var appStaticSettings = new AppStaticSettingsSO();
        var leaderboardsSettings = new LocalLeaderboardsSettingsSO();
        foreach (var installer in new MonoInstaller[]
        {
            new AppStaticSettingsInstaller().With("_appStaticSettings", appStaticSettings), new FileStorageInstaller(),
            new TelemetryModelInstaller(), new LocalLeaderboardsInstaller().With("_localLeaderboardsSettings", leaderboardsSettings)
        })
        {
            // Inject must come before InstallBindings so each installer has its injected members.
            // All four installers share this one container.
            container.Inject(installer);
            installer.InstallBindings();
        }

        Assert.Same(appStaticSettings, container.Resolve<AppStaticSettingsSO>());
        Assert.IsType<FileSystemFileStorage>(container.Resolve<IFileStorage>());
        // FileSystemFileStorage is bound only through IFileStorage, so asking for the concrete
        // type gives null.
        Assert.Null(container.TryResolve<FileSystemFileStorage>());
        Assert.Same(container.Resolve<TelemetryModel>(), container.Resolve<TelemetryModel>());
        Assert.Same(leaderboardsSettings, container.Resolve<LocalLeaderboardsSettingsSO>());
        Assert.Same(container.Resolve<LocalLeaderboardsModel>(), container.Resolve<LocalLeaderboardsModel>());
    }
}
