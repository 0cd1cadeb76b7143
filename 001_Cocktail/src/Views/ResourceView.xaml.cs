/*
 * User control whose content comes entirely from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
	public sealed partial class ResourceView : UserControl
	{
		public ResourceView()
		{
			this.InitializeComponent();
		}
	}
}
