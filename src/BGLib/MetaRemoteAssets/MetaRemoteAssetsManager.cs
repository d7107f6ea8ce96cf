using System;
using System.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace BGLib.MetaRemoteAssets
{
    /// <summary>
    /// The remote assets host: its catalog, which requests go to it, and where its locations are.
    /// </summary>
    public static class MetaRemoteAssetsManager
    {
        public const string kCatalogFileName = "catalog.json";

        private static string s_serverHost;

        public static string RemoteCatalogPath => $"{s_serverHost}/{kCatalogFileName}";

        public static void SetServerHost(string remoteAssetsBaseUrl) => s_serverHost = remoteAssetsBaseUrl.TrimEnd('/');

        public static bool IsMetaAddressableRequest(UnityWebRequest request) => request.url.StartsWith(s_serverHost + "/", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A location's relative id is taken as a path on the host; an absolute one stays as it is.
        /// </summary>
        public static string InternalIdTransformFunc(IResourceLocation location)
        {
            return location.InternalId.Contains("://") ? location.InternalId : $"{s_serverHost}/{location.InternalId.TrimStart('/')}";
        }

        public static void MakeRemoteCatalogTopPriority()
        {
            var locators = Addressables.ResourceLocators.OrderBy(locator => locator.LocatorId == RemoteCatalogPath ? 0 : 1).ToList();
            Addressables.ClearResourceLocators();
            locators.ForEach(Addressables.AddResourceLocator);
        }
    }
}
