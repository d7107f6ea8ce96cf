/*
 * Reads the saved player data file as a string before installation, then binds it under the id
 * "SavedPlayerData" for injection.
 */
using System.Threading.Tasks;
using BGLib.AppFlow.Initialization;
using Zenject;

public class PlayerDataAsyncLoader : AsyncInstaller
{
	private string _playerDataContent;

	protected override async Task LoadResourcesBeforeInstallAsync(IInstallerRegistry registry, DiContainer container)
	{
		_playerDataContent = await PlayerDataFileModel.LoadAsStringAsync(container.Resolve<IFileStorage>());
	}

	public override void InstallBindings()
	{
		// If the load step has not completed first, the bound string is null.
		Container.Bind<string>().WithId("SavedPlayerData").FromInstance(_playerDataContent)
			.AsSingle();
	}
}
