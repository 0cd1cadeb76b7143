using System.Windows;

namespace Cocktail
{
    /// <summary>
    /// Shows a licence (e-mail address and key) with a message, for the user to confirm.
    /// </summary>
    internal sealed partial class LicenseDialog : Window
    {
        public LicenseDialog()
        {
            InitializeComponent();
        }

        public string Email { get; set; }

        public string LicenseKey { get; set; }

        public string Message { get; set; }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
