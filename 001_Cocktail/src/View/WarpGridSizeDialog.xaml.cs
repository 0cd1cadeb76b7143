/*
 * A modal window that asks for the column and row counts of a warp grid. The constructor seeds the
 * two dependency properties with the current counts. The OK button sets DialogResult to true,
 * which closes the window, so the caller reads Columns and Rows after ShowDialog returns true.
 */
using System.Windows;

namespace Cocktail.View {
	/// <summary>
	/// Asks for the number of columns and rows of a warp layer's grid.
	/// </summary>
	public partial class WarpGridSizeDialog : Window {
		/// <summary>
		/// Both counts default to 1 until the constructor overwrites them.
		/// </summary>
		public static readonly DependencyProperty ColumnsProperty =
			DependencyProperty.Register(nameof(Columns), typeof(int), typeof(WarpGridSizeDialog), new PropertyMetadata(1));
		public static readonly DependencyProperty RowsProperty =
			DependencyProperty.Register(nameof(Rows), typeof(int), typeof(WarpGridSizeDialog), new PropertyMetadata(1));

		public WarpGridSizeDialog(int columns, int rows) {
			InitializeComponent();
			Columns = columns;
			Rows = rows;
		}

		public int Columns {
			get => (int)GetValue(ColumnsProperty);
			set => SetValue(ColumnsProperty, value);
		}

		public int Rows {
			get => (int)GetValue(RowsProperty);
			set => SetValue(RowsProperty, value);
		}

		private void OkButton_Click(object sender, RoutedEventArgs e) {
			DialogResult = true;
		}
	}
}
