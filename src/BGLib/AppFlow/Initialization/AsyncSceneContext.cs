/*
 * Drives the init scene through fixed, awaited stages in one new container, each stage finishing
 * before the next begins. Loaders and async installer loads can call AddInstaller to queue
 * installers. The queue is read once, at the install stage, so installers added after that are
 * never installed. Loader and async installer time are measured apart for telemetry. Any exception
 * stops the chain, leaves initializeTask faulted and is logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace BGLib.AppFlow.Initialization
{
    /// <summary>
    /// The init scene's context: installs the scene installers, pre-initializes AppInit, runs the loaders and
    /// async installers' loads, installs what they registered, resolves, then hands over to AppInit.
    /// </summary>
    public class AsyncSceneContext : SceneContext, IInstallerRegistry
    {
        [SerializeField] private MonoInstaller[] _monoInstallers;
        [SerializeField] private AsyncLoader[] _asyncLoaders;
        [SerializeField] private AsyncInstaller[] _asyncInstallers;
        [SerializeField] private AppInit _appInit;

        /// <summary>
        /// Installed in the order they were added, before the async installers and AppInit.
        /// </summary>
        private readonly List<IInstaller> _registeredInstallers = new List<IInstaller>();

        public int telemetryLoadersDurationMS { get; private set; }

        public int telemetryInstallersDurationMS { get; private set; }

        public Task initializeTask { get; private set; }

        public void AddInstaller(IInstaller installer) => _registeredInstallers.Add(installer);

        /// <summary>
        /// initializeTask is assigned before it is awaited, so code polling the context sees it
        /// from the first frame on.
        /// </summary>
        protected async void Start()
        {
            try
            {
                await (initializeTask = InitializeAsync());
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private async Task InitializeAsync()
        {
            Container = new DiContainer();
            Install("scene installers", _monoInstallers);
            Log("Pre-initializing " + _appInit.GetType().Name);
            await _appInit.PreInitializeAsync(this, Container);

            // The loader stopwatch is paused while the async installers load and resumed
            // afterwards. For example, 40 ms of loaders before, 100 ms of installer loads and 10
            // ms of loaders after report loaders 50 ms and installers 100 ms.
            var loadersStopwatch = Stopwatch.StartNew();
            await RunLoadersAsync(SynchronizationStep.Sync);
            await RunLoadersAsync(SynchronizationStep.PreInstall);
            loadersStopwatch.Stop();
            Log("Loading before install: " + Names(_asyncInstallers));
            var installersStopwatch = Stopwatch.StartNew();
            foreach (var installer in _asyncInstallers)
            {
                await installer.LoadBeforeInstallAsync(this, Container);
            }
            telemetryInstallersDurationMS = (int)installersStopwatch.ElapsedMilliseconds;
            loadersStopwatch.Start();
            await RunLoadersAsync(SynchronizationStep.AfterAssetLoading);
            telemetryLoadersDurationMS = (int)loadersStopwatch.ElapsedMilliseconds;

            // The async installers bind what they loaded earlier, and AppInit installs last, after
            // everything else it may depend on.
            Install("installers", _registeredInstallers.Concat(_asyncInstallers).Append(_appInit));
            Log("Resolving");
            Container.ResolveRoots();
            OnInstalled();
            Log($"Installed (loaders {telemetryLoadersDurationMS} ms, async installers {telemetryInstallersDurationMS} ms)");
            await _appInit.SetupAndTransitionAsync();
        }

        private async Task RunLoadersAsync(SynchronizationStep step)
        {
            // Each loader belongs to exactly one step, so across the three calls every loader runs
            // once.
            var loaders = _asyncLoaders.Where(loader => loader.synchronizationStep == step).ToList();
            Log($"Running {step} loaders: {Names(loaders)}");
            foreach (var loader in loaders)
            {
                await loader.LoadAsync(this, Container, CancellationToken.None);
            }
        }

        private void Install(string what, IEnumerable<IInstaller> installers)
        {
            var installing = installers.ToList();
            Log($"Installing {what}: {Names(installing)}");
            foreach (var installer in installing)
            {
                // Injecting first fills the installer's Container and its fields before its
                // InstallBindings uses them.
                Container.Inject(installer);
                installer.InstallBindings();
            }
        }

        private static string Names<T>(IEnumerable<T> items) => string.Join(", ", items.Select(item => item.GetType().Name));

        private static void Log(string message) => Debug.Log("[AsyncSceneContext] " + message);
    }
}
