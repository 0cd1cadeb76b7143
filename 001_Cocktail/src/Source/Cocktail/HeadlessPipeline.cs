using Cocktail;
using Cocktail.Model.Export;
using Cocktail.Utility;
using Cocktail.ViewModel;
using Cocktail.ViewModel.Export;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

// Headless command-line import-and-export pipeline. Loads the project named on the command line,
// waits for its data sources, then runs export for each set using either the export profile named
// by --profile, or (when omitted) each set's own default export profile. Exit code 0 = success,
// 2 = usage or pipeline failure, 1 = at least one card failed or an export returned no result.
//
// Every console line is also written to the durable log, and on a pipeline exception the stack
// trace goes there via Globals.Log while a short summary goes to the console.
internal sealed class HeadlessPipeline
{
    private readonly TextWriter _output;
    /// <summary>
    /// When true, RunCore shows the WelcomeWizard first, and a false result exits with code 2
    /// before any project loads.
    /// </summary>
    private bool _checkPrerequisites = true;
    public HeadlessPipeline(TextWriter output) { _output = output ?? TextWriter.Null; }
    public bool GetCheckPrerequisites() { return _checkPrerequisites; }
    public void SetCheckPrerequisites(bool a) { _checkPrerequisites = a; }
    /// <summary>
    /// Any exception from RunCore ends here: full detail to the log, type and message to the
    /// console, exit code 2.
    /// </summary>
    public async Task<int> Run(Cocktail.CommandLineOptions options) { try { return await RunCore(options); } catch (Exception ex) { Globals.Instance.Log.Error("Headless pipeline failed.", ex); WriteLine("ERROR: " + ex.GetType().Name + ": " + ex.Message); WriteLine("See: " + Globals.Instance.Log.FileName); return 2; } }
    /// <summary>
    /// ShowHelp returns 0 without loading. A set with null or no items is skipped and counted
    /// nowhere. A null LastResult forces exit code 1 even with zero errors.
    /// </summary>
    private async Task<int> RunCore(Cocktail.CommandLineOptions options) { if (options.ShowHelp) { WriteLine("Nothing to import."); return 0; } if (options.Error != null) { WriteLine(options.Error); WriteLine(string.Empty); WriteLine("Nothing to import."); return 2; } WriteLine("Cocktail Editor " + Globals.Instance.EditorVersion.ToString(3) + " (headless)"); WriteLine("Durable log: " + Globals.Instance.Log.FileName); if (_checkPrerequisites) { if (!await new WelcomeWizard().ShowDialog(false)) { WriteLine("Exiting."); return 2; } } MainWindowViewModel mainWindow = Globals.Instance.MainWindowVM; WriteLine("Loading project: " + options.ProjectFile); await mainWindow.LoadProject(options.ProjectFile); if (mainWindow.Project == null) { WriteLine("Project failed to load."); return 2; } await mainWindow.Project.Model.WhenDataSourcesLoaded(); List<(SetViewModel Set, ExportProfileViewModel Profile)> exports = ResolveExports(mainWindow.Project, options); if (exports == null) { return 2; } int totalExported = 0, totalSkipped = 0, totalErrors = 0; bool missingResult = false; for (int index = 0; index < exports.Count; index++) { SetViewModel set = exports[index].Set; ExportProfileViewModel profile = exports[index].Profile; string setName = set.Model.Name; if (set.Model.Items == null || set.Model.Items.Count == 0) { WriteLine("Set \"" + setName + "\": 0 cards; skipping."); continue; } WriteLine("Export set \"" + setName + "\" with profile \"" + profile.Model.Name + "\" via " + profile.DefaultExporter?.Name + "..."); await profile.Export(set.Model.Items, setName); ExportResult result = profile.LastResult; if (result == null) { WriteLine("  (export returned no result)"); missingResult = true; continue; } foreach (CardOutcomeEntry entry in result.Entries.Where(en => en.Outcome == CardOutcome.Failed)) { WriteLine("  FAIL " + entry.ItemId + (entry.IsBack ? " (back)" : string.Empty) + ": " + entry.Message); } WriteLine("  exported=" + result.Exported + " skipped=" + result.Skipped + " errors=" + result.Errors); totalExported += result.Exported; totalSkipped += result.Skipped; totalErrors += result.Errors; } await CommandLineQueue.WhenIdle(); WriteLine("Summary: exported=" + totalExported + " skipped=" + totalSkipped + " errors=" + totalErrors + " (" + exports.Count + " set" + (exports.Count == 1 ? string.Empty : "s") + ")"); return ((totalErrors > 0) || missingResult) ? 1 : 0; }
    /// <summary>
    /// All or nothing: an unknown set or profile name, or a set left without a profile or exporter,
    /// returns null and nothing is exported. Names match case-insensitively and the first match
    /// wins. A named profile overrides every set's default. A set named twice is exported twice.
    /// </summary>
    private List<(SetViewModel Set, ExportProfileViewModel Profile)> ResolveExports(ProjectViewModel project, Cocktail.CommandLineOptions options) { ExportProfileViewModel namedProfile = null; if (options.ExportPath != null) { namedProfile = project.ExportProfiles.FirstOrDefault(p => string.Equals(p.Model.Name, options.ExportPath, StringComparison.OrdinalIgnoreCase)); if (namedProfile == null) { WriteLine("No project export profile named \"" + options.ExportPath + "\" found. Available: " + FormatAvailable("(none)", project.ExportProfiles.Select(p => p.Model.Name))); return null; } } var sets = new List<SetViewModel>(); if (options.ExportItems.Count > 0) { foreach (string setName in options.ExportItems) { SetViewModel match = project.Sets.FirstOrDefault(s => string.Equals(s.Model.Name, setName, StringComparison.OrdinalIgnoreCase)); if (match == null) { WriteLine("No set named \"" + setName + "\" found. Available: " + FormatAvailable("(none)", project.Sets.Select(s => s.Model.Name))); return null; } sets.Add(match); } } else { sets.AddRange(project.Sets); } if (sets.Count == 0) { WriteLine("Project has no sets to export."); return null; } var result = new List<(SetViewModel, ExportProfileViewModel)>(); foreach (SetViewModel set in sets) { ExportProfileViewModel profile = namedProfile ?? set.DefaultExportProfile; if (profile == null) { WriteLine("Set \"" + set.Model.Name + "\" has no default export profile and --profile was not provided; skipping. Available project profiles: " + FormatAvailable("(none)", project.ExportProfiles.Select(p => p.Model.Name))); return null; } if (profile.DefaultExporter == null) { WriteLine("Profile \"" + profile.Model.Name + "\" has no available exporter; skipping."); return null; } result.Add((set, profile)); } return result; }
    /// <summary>
    /// Null and empty names are dropped. With none left only the label is returned; for label L and
    /// names A, "", B the result is L: "A", "B".
    /// </summary>
    private static string FormatAvailable(string label, IEnumerable<string> values) { List<string> names = values.Where(s => !string.IsNullOrEmpty(s)).ToList(); if (names.Count == 0) { return string.Empty + label + string.Empty; } return string.Empty + label + ": " + string.Join(", ", names.Select(s => "\"" + s + "\"")); }
    // Writes a headless-pipeline line to both the console and the durable log, so the log alone
    // reproduces what the operator saw. Console-write failures are swallowed; the Log.Info line
    // still lands.
    private void WriteLine(string line) { try { _output.WriteLine(line); } catch { } Globals.Instance.Log.Info(line); }
}
