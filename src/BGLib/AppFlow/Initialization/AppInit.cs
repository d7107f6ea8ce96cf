/*
 * Base class for the init scene's own init class. AsyncSceneContext first calls
 * PreInitializeAsync, which stores the context for subclasses before their own pre-init runs. It
 * later calls SetupAndTransitionAsync, which awaits the repeatable setup and starts the transition
 * only after that setup finishes.
 */
using System.Threading.Tasks;
using Zenject;

namespace BGLib.AppFlow.Initialization
{
    public abstract class AppInit : MonoInstaller
    {
        protected AsyncSceneContext asyncSceneContext { get; private set; }

        public Task PreInitializeAsync(AsyncSceneContext context, DiContainer container)
        {
            asyncSceneContext = context;
            return PreInitializeAsync(container);
        }

        public async Task SetupAndTransitionAsync()
        {
            await RepeatableSetupAsync();
            await TransitionToNextSceneAsync();
        }

        protected abstract Task PreInitializeAsync(DiContainer container);

        protected abstract Task RepeatableSetupAsync();

        protected abstract Task TransitionToNextSceneAsync();
    }
}
