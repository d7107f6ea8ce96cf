/*
 * Registers the file-system storage as a singleton under its interfaces.
 */
using Zenject;

public class FileStorageInstaller : MonoInstaller
{
    public override void InstallBindings()
    {
        Container.BindInterfacesTo<FileSystemFileStorage>().AsSingle();
    }
}
