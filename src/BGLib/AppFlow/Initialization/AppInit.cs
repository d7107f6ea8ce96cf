using System.Threading.Tasks;
using Zenject;

namespace BGLib.AppFlow.Initialization
{
    /// <summary>
    /// The init scene's own installer: pre-initialized before the loaders run, installed last, then set up
    /// and asked to move on to the next scenes.
    /// </summary>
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
