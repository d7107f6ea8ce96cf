/*
 * Loads a ScriptableObject of type T under the subclass's key during the pre-install stage. When
 * installing, it binds that same loaded instance as the single T. _asset is set only by the load,
 * so InstallBindings depends on running after the load has finished, which AsyncSceneContext's
 * stage order gives.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Zenject;

namespace BGLib.AppFlow.Initialization
{
    /// <summary>
    /// Loads the asset under assetRuntimeKey through Addressables before install and binds it.
    /// </summary>
    public abstract class ScriptableObjectReferenceAsyncInstaller<T> : AsyncInstaller where T : ScriptableObject
    {
        private T _asset;

        protected abstract string assetRuntimeKey { get; }

        protected static AsyncOperationHandle<T> LoadAsync(string key)
        {
            return Addressables.LoadAssetAsync<T>(key);
        }

        protected override async Task LoadResourcesBeforeInstallAsync(IInstallerRegistry registry, DiContainer container)
        {
            _asset = await LoadAsync(assetRuntimeKey).Task;
        }

        public override void InstallBindings()
        {
            Container.Bind<T>().FromInstance(_asset).AsSingle();
        }
    }
}
