/*
 * Code-behind for a brush editing control that exposes a SolidColorOnly flag, false by default,
 * and lets a click on the accent border toggle the palette button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cocktail.View
{
    /// <summary>
    /// BrushContol.xaml の相互作用ロジック
    /// </summary>
    public partial class BrushControl : UserControl
    {
        public BrushControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SolidColorOnlyProperty =
            DependencyProperty.Register(
                nameof(SolidColorOnly),
                typeof(bool),
                typeof(BrushControl),
                new PropertyMetadata(false));
        public bool SolidColorOnly
        {
            get => (bool)GetValue(SolidColorOnlyProperty);
            set => SetValue(SolidColorOnlyProperty, value);
        }

        private void AccentBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate null stays null after negation.
            PalleteButton.IsChecked = !PalleteButton.IsChecked;
            e.Handled = true; // イベントのバブリングを防ぐ
        }
    }
}
