/*
 * Code-behind for a print-options dialog window that exposes an ImageSheetPrinterViewModel through
 * the Printer dependency property, which defaults to null.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;

using Cocktail;
using Cocktail.ViewModel.Export;

namespace Cocktail.View {
    /// <summary>
    /// Interaction logic for PrintOptionsDialog.xaml
    /// </summary>
    public sealed partial class PrintOptionsDialog : Window {
        public static readonly DependencyProperty PrinterProperty = DependencyProperty.Register(nameof(Printer), typeof(ImageSheetPrinterViewModel), typeof(PrintOptionsDialog), new PropertyMetadata(null));
        public ImageSheetPrinterViewModel Printer
        {
            get
            {
                return (ImageSheetPrinterViewModel)GetValue(PrinterProperty);
            }
            set
            {
                SetValue(PrinterProperty, value);
            }
        }
        public PrintOptionsDialog()
        {
            InitializeComponent();
        }
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true is how the caller of ShowDialog learns the options were
            // accepted.
            DialogResult = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes without setting DialogResult, so ShowDialog does not report true.
            Close();
        }
       
    }
}
