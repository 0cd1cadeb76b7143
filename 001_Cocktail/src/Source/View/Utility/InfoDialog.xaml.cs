using System.Windows;
using System.Windows.Controls;

namespace Cocktail.View
{
	/// <summary>
	/// A simple dialog window showing a message to the user.
	/// </summary>
	public partial class InfoDialog : Window
	{
		/// <summary>
		/// Defaults to an empty string, so Message reads as null only if null is set explicitly.
		/// </summary>
		public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(InfoDialog), new PropertyMetadata(string.Empty));

		public InfoDialog()
		{
			InitializeComponent();
		}
		
		public string Message
		{
			get { return (string)GetValue(MessageProperty); }
			set { SetValue(MessageProperty, value); }
		}
	}
}
