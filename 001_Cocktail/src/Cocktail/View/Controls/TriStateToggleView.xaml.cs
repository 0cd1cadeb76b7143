/*
 * Lets a click anywhere on the canvas flip the CheckToggle check box and stops the click from
 * bubbling on.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Views
{
    public sealed partial class TriStateToggleView : UserControl
    {
        public TriStateToggleView()
        {
            InitializeComponent();
        }

        private void OnCanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Lifted negation leaves a null (indeterminate) state as null.
            this.CheckToggle.IsChecked = !this.CheckToggle.IsChecked;
            e.Handled = true;
        }
    }
}
