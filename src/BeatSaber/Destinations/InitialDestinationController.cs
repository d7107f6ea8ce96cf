using System.Threading.Tasks;
using BGLib.DotnetExtension.CommandLine;

namespace BeatSaber.Destinations
{
    public interface IInitialDestinationResolver
    {
        Task InitializeScenesAsync();
    }

    /// <summary>
    /// Holds the first destination (by default the main menu after the health warning) and opens its
    /// scenes through the resolver that registers itself here.
    /// </summary>
    public class InitialDestinationController
    {
        private IInitialDestinationResolver _resolver;

        public Destination initialDestination { get; private set; } = new Destination(DestinationTarget.MainMenu) { shouldLoadHealthWarning = true };

        public void SetTargetDestination(Destination destination) => initialDestination = destination;

        public void SetDestinationResolver(IInitialDestinationResolver resolver) => _resolver = resolver;

        public Task InitializeScenesAsync() => _resolver.InitializeScenesAsync();
    }

    public static class CommandLineOptionDestinationExtensions
    {
        /// <summary>
        /// The values given to the option on the command line.
        /// </summary>
        public static string[] ToDestinationArguments(this string option, CommandLineParserResult commandLineArguments) => commandLineArguments.GetValues(option);
    }
}
