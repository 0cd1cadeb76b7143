using System.Printing;
using System.Windows;
using System.Windows.Controls;

using Cocktail;

namespace App.Views {
    /// <summary>
    /// Interaction logic for PrintSizeChooser.xaml
    /// </summary>
    public sealed partial class PrinterDialog : Window {
        public static readonly DependencyProperty PrinterProperty = DependencyProperty.Register(nameof(Printer), typeof(PrintJob), typeof(PrinterDialog), new PropertyMetadata(null));
        public PrintJob Printer
        {
            get
            {
                return (PrintJob)GetValue(PrinterProperty);
            }
            set
            {
                SetValue(PrinterProperty, value);
            }
        }
        public PrinterDialog()
        {
            InitializeComponent();
        }
        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
       
    }
}
