/*
 * Loads a remote Addressables content catalog during app start-up and then registers an installer
 * that says whether cached remote assets must be used instead. LoadInternalAsync first points
 * MetaRemoteAssetsManager at the configured host and returns early if a locator for the remote
 * catalog already exists. Otherwise it resolves the user agent provider from the container,
 * installs global Addressables hooks, loads the catalog and raises its priority. Any exception in
 * these steps switches to cached mode. The finally block registers the installer on every path,
 * including the early return.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeatSaber.Init;
using BGLib.AppFlow.Initialization;
using BGLib.MetaRemoteAssets.Installers;
using BGLib.UnityExtension;
using OculusStudios.MetaNetworking.Utils;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Zenject;

namespace BGLib.MetaRemoteAssets
{
    public class MetaRemoteAssetsLoader : AsyncLoader
    {
        [SerializeField] private NetworkConfigSO _networkConfig;

        private IMetaApiUserAgentProvider _metaApiUserAgentProvider;


        public override SynchronizationStep synchronizationStep => SynchronizationStep.AfterAssetLoading;


        protected override async Task LoadInternalAsync(IInstallerRegistry registry, DiContainer container, CancellationToken cancellationToken)
        {
            MetaRemoteAssetsManager.SetServerHost(_networkConfig.remoteAssetsBaseUrl);
            bool useCachedRemoteAssets = false;
            try
            {
                // If catalog is already loaded - do nothing
                if (Addressables.ResourceLocators.Any(locator => locator.LocatorId == MetaRemoteAssetsManager.RemoteCatalogPath))
                {
                    return;
                }

                // Resolved before the hooks are installed because WebRequestOverride reads this
                // field for every matching request.
                _metaApiUserAgentProvider = container.Resolve<IMetaApiUserAgentProvider>();
                // These assignments are static on Addressables, so they affect all later
                // Addressables requests, not only the catalog load.
                ApplyAddressablesOverrides();

                await Addressables.LoadContentCatalogAsync(MetaRemoteAssetsManager.RemoteCatalogPath).GetAwaiter();
                MetaRemoteAssetsManager.MakeRemoteCatalogTopPriority();
            }
            catch (Exception exception)
            {
                Debug.LogError($"Failed to load cached remote catalog: {exception.Message}");
                // The catalog load or any step before it failed, so the installer is told to fall
                // back to cached remote assets.
                useCachedRemoteAssets = true;
            }
            finally
            {
                // Runs after the early return too, and the flag is still false on that path.
                MetaRemoteAssetsInstaller metaRemoteAssetInstaller = new MetaRemoteAssetsInstaller(useCachedRemoteAssets);
                registry.AddInstaller(metaRemoteAssetInstaller);
            }
        }


        private void ApplyAddressablesOverrides()
        {
            Addressables.WebRequestOverride = WebRequestOverride;
            Addressables.InternalIdTransformFunc = MetaRemoteAssetsManager.InternalIdTransformFunc;
        }

        private void WebRequestOverride(UnityWebRequest request)
        {
            if (MetaRemoteAssetsManager.IsMetaAddressableRequest(request))
            {
                // If we don't modify the URL in any way, then Addressables will not ask the CachingHandler to generate hash-based filenames.
                // Using ?access_token= with url to make native cache workable with short time access tokens
                request.url = $"{request.url.Replace(@"\", "/")}/?access_token=" +
                              $"{_networkConfig.graphAccessToken}&platform={MetaRemoteAssetsInstaller.GetPlatform()}" +
                              $"&app_id={_networkConfig.graphAppId}" +
                              $"&client_version={GameVersionProvider.GetContentVersion().ToString()}";
                // The user agent is read when each request is made, so a later locale change
                // reaches subsequent requests.
                request.SetRequestHeader("X-APIX-User-Agent", _metaApiUserAgentProvider.userAgent);
            }
        }
    }
}
