using UnityEngine;
using Zenject;

namespace BGLib.MetaRemoteAssets.Installers
{
    /// <summary>
    /// Tells later code, by the id kUseCachedRemoteAssetsId, whether to use the cached remote assets.
    /// </summary>
    public class MetaRemoteAssetsInstaller : Installer<MetaRemoteAssetsInstaller>
    {
        public const string kUseCachedRemoteAssetsId = "UseCachedRemoteAssets";

        private readonly bool _useCachedRemoteAssets;

        public MetaRemoteAssetsInstaller(bool useCachedRemoteAssets)
        {
            _useCachedRemoteAssets = useCachedRemoteAssets;
        }

        /// <summary>
        /// The store platform that the remote assets are asked for; this build runs on Steam.
        /// </summary>
        public static string GetPlatform() => "steam";

        public override void InstallBindings()
        {
            Debug.Log($"[MetaRemoteAssetsInstaller] Use cached remote assets: {_useCachedRemoteAssets}");
            Container.Bind<bool>().WithId(kUseCachedRemoteAssetsId).FromInstance(_useCachedRemoteAssets).AsSingle();
        }
    }
}
