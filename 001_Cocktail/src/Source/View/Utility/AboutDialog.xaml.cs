using System.Windows;

namespace Cocktail.View
{
	/// <summary>
	/// Shows the program's name and version.
	/// </summary>
	public partial class AboutDialog : Window
	{
		public AboutDialog()
		{
			InitializeComponent();
		}
	}
}
