namespace Cocktail
{
    /// <summary>
    /// The table of the strings the obfuscator moved out of CommandLineOptions, by id.
    /// </summary>
    internal static class ProtectedStrings
    {
        private static readonly Dictionary<int, string> _strings = new Dictionary<int, string>
        {
            { 1382821128, "'." },
            { 1382821146, "' and '" },
            { 1382821157, "No project file given: '" },
            { 1382821170, ".cocktail" },
            { 1382821194, "Only one project file can be given, found '" },
            { 1382821203, "Unknown option: " },
            { 1382821250, "--set" },
            { 1382821267, "--export" },
            { 1382821302, "--set needs a set name." },
            { 1382821345, "-h" },
            { 1382821354, "-?" },
            { 1382821372, "--help" },
            { 1382821461, "--set can only be used with --export." },
            { 1382821478, "-" },
            { 1382821529, "--export needs a project file." },
            { 1382821606, "' was read as the export path. Give the project file before --export." },
        };

        /// <summary>
        /// Gets the string stored under the given id.
        /// </summary>
        public static string Get(int id)
        {
            return _strings[id];
        }
    }
}
