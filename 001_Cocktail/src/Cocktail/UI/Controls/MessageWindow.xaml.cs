using System.Windows;

namespace App.Views
{
    /// <summary>
    /// A window that shows a message
    /// </summary>
    public sealed partial class MessageWindow : Window
    {
        #region Dependency Properties

        /// <summary>
        /// A dependency property for the message
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(MessageWindow),
                new PropertyMetadata(string.Empty));

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public MessageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        public string Message
        {
            // The getter and setter only forward to the dependency property. Bindings and styles
            // write MessageProperty directly and skip this wrapper. An unset message reads as an
            // empty string because of the registered default.
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
    }
}
