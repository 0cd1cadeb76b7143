using System.Diagnostics;

namespace App.Views;

/// <summary>
/// Updating the editor: opens the editor's website, where the newer builds are.
/// </summary>
internal static class Updater
{
	internal static void CheckForUpdates(object version)
	{
		Process.Start(new ProcessStartInfo(ResourceStrings.Lookup(66529511)) { UseShellExecute = true });
	}
}
