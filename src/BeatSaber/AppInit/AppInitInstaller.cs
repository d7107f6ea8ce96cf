using BeatSaber.Destinations;
using BGLib.Polyglot;
using Zenject;

namespace BeatSaber.AppInit
{
    /// <summary>
    /// Binds what the init scene's loaders and init class resolve and no other installer binds.
    /// </summary>
    public class AppInitInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<InitialDestinationController>().AsSingle();
            Container.Bind<LocalizationModel>().AsSingle();
            Container.BindInterfacesAndSelfTo<MetaApiUserAgentProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<MetaApiUserAgentLocaleUpdater>().AsSingle();
        }
    }
}
