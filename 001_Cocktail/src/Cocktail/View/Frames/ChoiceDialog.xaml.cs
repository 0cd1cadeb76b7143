/*
 * Dialog window that shows a message with two labelled option buttons and a cancel button, and
 * records which one was chosen. The choice starts as Cancel, so closing the window any other way
 * also reads back as Cancel. The option buttons set DialogResult to true, which requires the
 * window to have been opened with ShowDialog; the cancel button only closes, so ShowDialog returns
 * false. Callers read the outcome through GetChoice after the dialog closes.
 */
using System.Windows;

namespace App.Views
{
    public sealed partial class ChoiceDialog : Window
    {
        /// <summary>
        /// Stays Cancel unless a handler changes it, which covers closing from the title bar.
        /// </summary>
        private DialogChoice m_choice = DialogChoice.Cancel;

        public ChoiceDialog()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(66530598), typeof(string), typeof(ChoiceDialog),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to false; callers must switch it on to enable cancel.
        /// </summary>
        public static readonly DependencyProperty IsCancelEnabledProperty =
            DependencyProperty.Register(ResourceStrings.Lookup(66530640), typeof(bool), typeof(ChoiceDialog),
                new PropertyMetadata(false));

        public static readonly DependencyProperty Option1Property =
            DependencyProperty.Register(ResourceStrings.Lookup(66530634), typeof(string), typeof(ChoiceDialog),
                new PropertyMetadata(ResourceStrings.Lookup(66521853)));

        public static readonly DependencyProperty Option2Property =
            DependencyProperty.Register(ResourceStrings.Lookup(66530676), typeof(string), typeof(ChoiceDialog),
                new PropertyMetadata(ResourceStrings.Lookup(66521835)));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool IsCancelEnabled
        {
            get { return (bool)GetValue(IsCancelEnabledProperty); }
            set { SetValue(IsCancelEnabledProperty, value); }
        }

        public string Option1
        {
            get { return (string)GetValue(Option1Property); }
            set { SetValue(Option1Property, value); }
        }

        public string Option2
        {
            get { return (string)GetValue(Option2Property); }
            set { SetValue(Option2Property, value); }
        }

        public DialogChoice GetChoice()
        {
            return this.m_choice;
        }

        public void SetChoice(DialogChoice value)
        {
            this.m_choice = value;
        }


        private void OnOption1Click(object sender, RoutedEventArgs e)
        {
            SetChoice(DialogChoice.Option1);

            // Setting DialogResult throws InvalidOperationException unless the window was opened
            // with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        private void OnOption2Click(object sender, RoutedEventArgs e)
        {
            SetChoice(DialogChoice.Option2);

            this.DialogResult = true;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            SetChoice(DialogChoice.Cancel);
            // DialogResult is left unset, so ShowDialog returns false.
            this.Close();
        }
    }
}
