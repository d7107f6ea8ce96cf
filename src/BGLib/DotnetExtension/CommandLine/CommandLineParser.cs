using System;
using System.Collections.Generic;
using System.Linq;

namespace BGLib.DotnetExtension.CommandLine
{
    public static class CommandLineParser
    {
        /// <summary>
        /// Finds the known options among the arguments; the arguments that follow an option, up to the next
        /// one starting with "--", are its values. Other arguments are ignored.
        /// </summary>
        public static CommandLineParserResult ParseCommandLine(string[] arguments, string[] options)
        {
            var result = new CommandLineParserResult();
            List<string> values = null;
            foreach (var argument in arguments)
            {
                if (options.Contains(argument))
                {
                    values = result.Add(argument);
                }
                else if (argument.StartsWith("--", StringComparison.Ordinal))
                {
                    values = null;
                }
                else
                {
                    values?.Add(argument);
                }
            }
            return result;
        }
    }

    public class CommandLineParserResult
    {
        private readonly Dictionary<string, List<string>> _values = new Dictionary<string, List<string>>();

        public bool Contains(string option) => _values.ContainsKey(option);

        public string[] GetValues(string option) => _values.TryGetValue(option, out var values) ? values.ToArray() : Array.Empty<string>();

        internal List<string> Add(string option)
        {
            if (!_values.TryGetValue(option, out var values))
            {
                _values[option] = values = new List<string>();
            }
            return values;
        }
    }

    public static class CustomizableEnvironmentCommandLineArgsProvider
    {
        /// <summary>
        /// When set (by an editor or a test run), these arguments are used instead of the process's own.
        /// </summary>
        public static string[] customCommandLineArgs { get; set; }

        public static string[] GetCommandLineArgs() => customCommandLineArgs ?? Environment.GetCommandLineArgs();
    }
}
