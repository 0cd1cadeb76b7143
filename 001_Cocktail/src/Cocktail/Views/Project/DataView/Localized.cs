// The table of strings the obfuscator moved out of ProjectView.
namespace App.Views;

/// <summary>
/// Every member is a const string, so its text is compiled into each place that uses it; the four
/// removal questions share one wording and differ only in the item they name.
/// </summary>
internal static class Localized
{
    public const string RemoveDataSource = "Do you want to remove this data source from the project?";
    public const string RemoveSet = "Do you want to remove this set from the project?";
    public const string RemoveLayout = "Do you want to remove this layout from the project?";
    public const string RemoveExportProfile = "Do you want to remove this export profile from the project?";
    public const string YesRemove = "Yes, remove";
    public const string NoKeep = "No, keep";
}
