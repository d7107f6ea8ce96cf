/*
 * Holds app initialization until the local leaderboards model has loaded, and installs no bindings
 * itself.
 */
using System.Threading.Tasks;
using BGLib.AppFlow.Initialization;
using Zenject;

public class LocalLeaderboardsAsyncLoader : AsyncInstaller
{
    protected override Task LoadResourcesBeforeInstallAsync(IInstallerRegistry registry, DiContainer container)
    {
        // Requires LocalLeaderboardsModel to be bound already, as LocalLeaderboardsInstaller does.
        return container.Resolve<LocalLeaderboardsModel>().LoadAsync();
    }

    public override void InstallBindings()
    {
    }
}
