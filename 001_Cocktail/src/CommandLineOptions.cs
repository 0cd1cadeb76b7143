namespace Cocktail
{
    /// <summary>
    /// Options parsed from the application's command line.
    /// </summary>
    internal sealed class CommandLineOptions
    {
        private readonly List<string> _exportItems = new List<string>();

        /// <summary>
        /// Project file given as the positional argument, if any.
        /// </summary>
        public string? ProjectFile { get; private set; }

        /// <summary>
        /// Whether an export was requested.
        /// </summary>
        public bool Export { get; private set; }

        /// <summary>
        /// Target path of the export, if one was given.
        /// </summary>
        public string? ExportPath { get; private set; }

        /// <summary>
        /// Items selected for the export.
        /// </summary>
        public IReadOnlyList<string> ExportItems => _exportItems;

        /// <summary>
        /// Whether the help text was requested.
        /// </summary>
        public bool ShowHelp { get; private set; }

        /// <summary>
        /// First error found while parsing, if any.
        /// </summary>
        public string? Error { get; private set; }

        /// <summary>
        /// Whether the command line asks for work to be done without the main window.
        /// </summary>
        public bool IsCommandLineRun => Export || ShowHelp || Error != null;

        /// <summary>
        /// Parses the given command-line arguments.
        /// </summary>
        /// <param name="args">Arguments to parse; <see langword="null"/> is treated as none.</param>
        /// <returns>The parsed options.</returns>
        public static CommandLineOptions Parse(string[]? args)
        {
            // Parsing never throws for bad input; every problem is reported through Error, and
            // parsing continues past it.
            CommandLineOptions options = new CommandLineOptions();
            if (args == null)
            {
                // A null array parses the same as an empty one, giving an options object with
                // every default.
                args = Array.Empty<string>();
            }

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                // The next argument counts as a value only if it exists and is not itself an
                // option, so an option followed directly by another option takes no value.
                bool hasValue = i + 1 < args.Length && !IsOption(args[i + 1]);

                if (Matches(arg, ProtectedStrings.Get(1382821372)) || Matches(arg, ProtectedStrings.Get(1382821345)) ||
                    Matches(arg, ProtectedStrings.Get(1382821354)))
                {
                    options.ShowHelp = true;
                }
                else if (Matches(arg, ProtectedStrings.Get(1382821267)))
                {
                    options.Export = true;
                    if (hasValue)
                    {
                        // The pre-increment consumes the value so the loop skips it; the path is
                        // optional, so this option with no value leaves ExportPath null.
                        options.ExportPath = args[++i];
                    }
                }
                else if (Matches(arg, ProtectedStrings.Get(1382821250)))
                {
                    if (!hasValue)
                    {
                        // The ??= keeps only the first error; later errors never replace it.
                        options.Error ??= ProtectedStrings.Get(1382821302);
                    }
                    else
                    {
                        options._exportItems.Add(args[++i]);
                    }
                }
                else if (IsOption(arg))
                {
                    options.Error ??= ProtectedStrings.Get(1382821203) + arg;
                }
                else if (options.ProjectFile == null)
                {
                    // Only the first non-option argument becomes the project file; any further one
                    // is reported below.
                    options.ProjectFile = arg;
                }
                else
                {
                    options.Error ??= ProtectedStrings.Get(1382821194) + options.ProjectFile +
                                      ProtectedStrings.Get(1382821146) + arg + ProtectedStrings.Get(1382821128);
                }
            }

            // Export needs a project file; the message differs when the export path ends with a
            // given suffix, compared case-insensitively.
            if (options.Error == null && options.Export && options.ProjectFile == null)
            {
                if (options.ExportPath != null &&
                    options.ExportPath.EndsWith(ProtectedStrings.Get(1382821170), StringComparison.OrdinalIgnoreCase))
                {
                    options.Error = ProtectedStrings.Get(1382821157) + options.ExportPath + ProtectedStrings.Get(1382821606);
                }
                else
                {
                    options.Error = ProtectedStrings.Get(1382821529);
                }
            }

            // Export items are only valid together with the export option; checked only if nothing
            // failed earlier.
            if (options.Error == null && options._exportItems.Count > 0 && !options.Export)
            {
                options.Error = ProtectedStrings.Get(1382821461);
            }

            return options;
        }

        private static bool Matches(string arg, string option)
        {
            // Option names match case-insensitively.
            return string.Equals(arg, option, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsOption(string? arg)
        {
            // The option prefix check is case-sensitive, and null is never an option.
            return arg != null && arg.StartsWith(ProtectedStrings.Get(1382821478), StringComparison.Ordinal);
        }
    }
}
