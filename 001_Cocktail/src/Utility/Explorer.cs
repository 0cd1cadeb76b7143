using System.Diagnostics;

namespace Cocktail.Utility
{
	/// <summary>
	/// The Windows file explorer.
	/// </summary>
	internal static class Explorer
	{
		/// <summary>
		/// Opens the folder of the file in the explorer, with the file selected.
		/// </summary>
		internal static void ShowInFolder(string path)
		{
			Process.Start("explorer.exe", "/select,\"" + path + "\"");
		}
	}
}
