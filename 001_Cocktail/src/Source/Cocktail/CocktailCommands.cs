/*
 * Holds the main window's routed commands as static shared instances. Each has a display text, a
 * name equal to its field name and this class as owner. A handler is attached through a command
 * binding on the same instance, so invoking or binding must use these fields rather than new
 * commands with equal names. None holds state; the commands only carry identity, text and, for
 * SaveAll, a gesture.
 */
using System.Windows.Input;

namespace Cocktail
{
	/// <summary>
	/// The commands of the main window (MainWindow.xaml binds each to its handler).
	/// </summary>
	public static class CocktailCommands
	{
		/// <summary>
		/// The first argument is the text a menu item or button can show; the second is the
		/// command's Name, taken from the field by nameof so a rename keeps both in step. The text
		/// is free, as with NewConfig shown as "Settings" or ShowLog shown as "Macros".
		/// </summary>
		public static readonly RoutedUICommand ExportProfile = new RoutedUICommand("Export", nameof(ExportProfile), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewLayout = new RoutedUICommand("New Layout", nameof(NewLayout), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewSet = new RoutedUICommand("New Set", nameof(NewSet), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewQRCodeLayout = new RoutedUICommand("New QR Code Layout", nameof(NewQRCodeLayout), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewConfig = new RoutedUICommand("Settings", nameof(NewConfig), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewDataSource = new RoutedUICommand("New Data Source", nameof(NewDataSource), typeof(CocktailCommands));
		public static readonly RoutedUICommand ShowLog = new RoutedUICommand("Macros", nameof(ShowLog), typeof(CocktailCommands));
		public static readonly RoutedUICommand RefreshDataSource = new RoutedUICommand("Refresh Data Source", nameof(RefreshDataSource), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewExportProfile = new RoutedUICommand("New Export Profile", nameof(NewExportProfile), typeof(CocktailCommands));
		public static readonly RoutedUICommand NewMacro = new RoutedUICommand("New Macro", nameof(NewMacro), typeof(CocktailCommands));
		/// <summary>
		/// SaveAll is the only command in this class with a built-in key gesture. Ctrl+Shift+S
		/// raises it from any focused element whose route reaches a binding for it, with no
		/// separate key binding in the window.
		/// </summary>
		public static readonly RoutedUICommand SaveAll = new RoutedUICommand("Save All", nameof(SaveAll), typeof(CocktailCommands),
			new InputGestureCollection { new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift) });
		public static readonly RoutedUICommand CloseProject = new RoutedUICommand("Close Project", nameof(CloseProject), typeof(CocktailCommands));
		public static readonly RoutedUICommand ShowLayoutEditor = new RoutedUICommand("Layout Editor", nameof(ShowLayoutEditor), typeof(CocktailCommands));
		public static readonly RoutedUICommand Contact = new RoutedUICommand("Contact", nameof(Contact), typeof(CocktailCommands));
		public static readonly RoutedUICommand ReportIssue = new RoutedUICommand("Report an Issue", nameof(ReportIssue), typeof(CocktailCommands));
		public static readonly RoutedUICommand About = new RoutedUICommand("About", nameof(About), typeof(CocktailCommands));
		public static readonly RoutedUICommand ShowWelcome = new RoutedUICommand("Welcome", nameof(ShowWelcome), typeof(CocktailCommands));
		public static readonly RoutedUICommand CloseAllTabs = new RoutedUICommand("Close All Tabs", nameof(CloseAllTabs), typeof(CocktailCommands));
		public static readonly RoutedUICommand SubmitTemplate = new RoutedUICommand("Submit Template", nameof(SubmitTemplate), typeof(CocktailCommands));
	}
}
