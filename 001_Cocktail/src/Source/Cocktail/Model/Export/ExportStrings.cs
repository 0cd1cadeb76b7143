// Stand-in for the strings the first commit hides behind AF(encrypted literal) in the export classes: it decodes nothing
// and returns one fixed placeholder for every literal (see README, "Hidden strings").
global using static Cocktail.Model.Export.ExportStrings;

namespace Cocktail.Model.Export
{
    internal static class ExportStrings
    {
        internal static string AF(string literal)
        {
            return "(hidden string)";
        }
    }
}
