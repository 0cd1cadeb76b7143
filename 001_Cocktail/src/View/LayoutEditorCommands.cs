using System.Windows.Input;

namespace Cocktail.View {
	/// <summary>
	/// Commands of the layout editor (LayoutEditor.xaml binds them).
	/// </summary>
	public static class LayoutEditorCommands {
		/// <summary>
		/// Nudge has no key gesture here, unlike the other three, so it runs only when invoked
		/// directly or through a key binding made elsewhere.
		/// </summary>
		public static readonly RoutedUICommand Nudge = new RoutedUICommand("Nudge", nameof(Nudge), typeof(LayoutEditorCommands));
		public static readonly RoutedUICommand Duplicate = new RoutedUICommand("Duplicate", nameof(Duplicate), typeof(LayoutEditorCommands),
			new InputGestureCollection { new KeyGesture(Key.D, ModifierKeys.Control) });
		public static readonly RoutedUICommand ToggleGroup = new RoutedUICommand("Group / Ungroup", nameof(ToggleGroup), typeof(LayoutEditorCommands),
			new InputGestureCollection { new KeyGesture(Key.G, ModifierKeys.Control) });
		public static readonly RoutedUICommand ToggleSculpt = new RoutedUICommand("Sculpt", nameof(ToggleSculpt), typeof(LayoutEditorCommands),
			new InputGestureCollection { new KeyGesture(Key.B, ModifierKeys.Control) });
	}
}
