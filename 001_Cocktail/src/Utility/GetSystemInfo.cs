using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Cocktail.Utility
{
	/// <summary>
	/// Gathers the program's and the system's versions and opens the user's mail program with them, to contact the makers.
	/// </summary>
	internal static class GetSystemInfo
	{
		internal static void Info(object sender)
		{
			string body = AppConstants.Title + " " + Globals.Instance.EditorVersion + "\r\n"
				+ RuntimeInformation.OSDescription + " (" + RuntimeInformation.OSArchitecture + ")\r\n"
				+ RuntimeInformation.FrameworkDescription + "\r\n";
			string mail = "mailto:?subject=" + Uri.EscapeDataString(AppConstants.Title + " system information") + "&body=" + Uri.EscapeDataString(body);
			Process.Start(new ProcessStartInfo(mail) { UseShellExecute = true });
		}
	}
}
