using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Interaction logic for GoToPageButton.xaml
    /// </summary>
    public partial class PlaceholderView : UserControl
    {
        /// <summary>
        /// Has no logic of its own; its content comes entirely from its XAML.
        /// </summary>
        public PlaceholderView()
        {
            InitializeComponent();
        }
    }
}
