using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// A dialog window for property names
    /// </summary>
    public sealed partial class PropertyNameDialog : Window
    {
        #region Dependency Properties

        /// <summary>
        /// The width defaults to 120 when the dialog does not set it.
        /// </summary>
        public static readonly DependencyProperty PropertyNameWidthProperty =
          DependencyProperty.Register("PropertyNameWidth", typeof (double), typeof(PropertyNameDialog), 
              new PropertyMetadata(120.0));

        #endregion

        public PropertyNameDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the property name width
        /// </summary>
        public double PropertyNameWidth
        {
            get { return (double)GetValue(PropertyNameWidthProperty); }
            set { SetValue(PropertyNameWidthProperty, value); }
        }

        /// <summary>
        /// Handles an OK button click event
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult may only be set on a window opened with ShowDialog. Setting it on a
            // window opened with Show throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handles an Cancel button click event
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false for a cancel.
            Close();
        }
    }
}
