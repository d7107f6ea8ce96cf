// Replacement for Unity's Addressables (not available here): the scenes and assets that the host registers,
// and content catalogs, JSON objects of keys and internal ids, read through UnityWebRequest.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(Task<TObject> task)
        {
            Task = task;
        }

        public Task<TObject> Task { get; }

        /// <summary>
        /// In this stub, Result waits on the task and throws if the load failed. Unity's handle
        /// does not block to give its Result; waiting takes WaitForCompletion.
        /// </summary>
        public TObject Result => Task.Result;
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string InternalId { get; }
    }

    public class ResourceLocationBase : IResourceLocation
    {
        public ResourceLocationBase(string name, string id)
        {
            InternalId = id;
        }

        public string InternalId { get; }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance
    {
        public Scene Scene { get; internal set; }
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
        string LocatorId { get; }
    }

    public class ResourceLocationMap : IResourceLocator
    {
        public ResourceLocationMap(string id)
        {
            LocatorId = id;
        }

        public string LocatorId { get; }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, Action> s_sceneBuilders = new Dictionary<object, Action>();
        private static readonly Dictionary<object, object> s_assets = new Dictionary<object, object>();
        private static readonly List<IResourceLocator> s_resourceLocators = new List<IResourceLocator>();

        public static IEnumerable<IResourceLocator> ResourceLocators => s_resourceLocators;

        public static Action<UnityWebRequest> WebRequestOverride { get; set; }

        /// <summary>
        /// This stub stores the function but never applies it. Unity's Addressables passes
        /// locations through it when resolving internal ids.
        /// </summary>
        public static Func<IResourceLocation, string> InternalIdTransformFunc { get; set; }

        /// <summary>
        /// The host's part: what the build holds under a key (a scene is built when it loads).
        /// </summary>
        public static void RegisterScene(object key, Action buildScene) => s_sceneBuilders[key] = buildScene;

        public static void RegisterAsset(object key, object asset) => s_assets[key] = asset;

        public static void AddResourceLocator(IResourceLocator locator) => s_resourceLocators.Add(locator);

        public static void ClearResourceLocators() => s_resourceLocators.Clear();

        /// <summary>
        /// This stub ignores loadMode and activateOnLoad and builds the scene before returning.
        /// Unity honours the mode, where Single unloads the other scenes, and loads over later
        /// frames.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true)
        {
            return Load(() =>
            {
                var buildScene = s_sceneBuilders.TryGetValue(key, out var builder) ? builder : throw new KeyNotFoundException($"No scene under the key '{key}'");
                var scene = SceneManager.CreateScene(key.ToString());
                buildScene();
                Debug.Log($"[Addressables] Loaded scene {key}");
                return new SceneInstance { Scene = scene };
            });
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            return Load(() => s_assets.TryGetValue(key, out var asset) ? (TObject)asset : throw new KeyNotFoundException($"No asset under the key '{key}'"));
        }

        public static AsyncOperationHandle<IResourceLocator> LoadContentCatalogAsync(string catalogPath)
        {
            return new AsyncOperationHandle<IResourceLocator>(LoadContentCatalogTaskAsync(catalogPath));
        }

        private static AsyncOperationHandle<TObject> Load<TObject>(Func<TObject> load)
        {
            try
            {
                return new AsyncOperationHandle<TObject>(Task.FromResult(load()));
            }
            catch (Exception exception)
            {
                return new AsyncOperationHandle<TObject>(Task.FromException<TObject>(exception));
            }
        }

        private static async Task<IResourceLocator> LoadContentCatalogTaskAsync(string catalogPath)
        {
            var request = new UnityWebRequest(catalogPath);
            WebRequestOverride?.Invoke(request);
            // The stub only counts the catalog's ids. The returned map holds no locations, unlike
            // a Unity catalog locator, which resolves keys to locations.
            var internalIds = JsonSerializer.Deserialize<Dictionary<string, string>>(await request.SendWebRequest());
            var locator = new ResourceLocationMap(catalogPath);
            s_resourceLocators.Add(locator);
            Debug.Log($"[Addressables] Loaded content catalog {catalogPath} ({internalIds.Count} entries)");
            return locator;
        }
    }
}
