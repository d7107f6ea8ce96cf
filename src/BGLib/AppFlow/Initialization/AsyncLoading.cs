using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace BGLib.AppFlow.Initialization
{
    public enum SynchronizationStep
    {
        Sync,
        PreInstall,
        AfterAssetLoading
    }

    public interface IInstallerRegistry
    {
        void AddInstaller(IInstaller installer);
    }

    /// <summary>
    /// Runs before the init scene installs; it may register installers that are installed afterwards.
    /// </summary>
    public abstract class AsyncLoader : MonoBehaviour
    {
        public abstract SynchronizationStep synchronizationStep { get; }

        public Task LoadAsync(IInstallerRegistry registry, DiContainer container, CancellationToken cancellationToken)
        {
            return LoadInternalAsync(registry, container, cancellationToken);
        }

        protected abstract Task LoadInternalAsync(IInstallerRegistry registry, DiContainer container, CancellationToken cancellationToken);
    }

    /// <summary>
    /// An installer of the init scene that loads what it binds before any installer runs.
    /// </summary>
    public abstract class AsyncInstaller : MonoInstaller
    {
        public Task LoadBeforeInstallAsync(IInstallerRegistry registry, DiContainer container)
        {
            return LoadResourcesBeforeInstallAsync(registry, container);
        }

        protected abstract Task LoadResourcesBeforeInstallAsync(IInstallerRegistry registry, DiContainer container);
    }
}
