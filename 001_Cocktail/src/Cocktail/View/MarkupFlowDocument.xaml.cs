using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Cocktail.View;

/// <summary>
/// This control acts as a view for the markup flow document result from the
/// global markup interpreter in the ViewModel project. Instantiate this control
/// to receive an instance of a FlowDocument with the correct WPF layout.
/// </summary>
public partial class MarkupFlowDocument : System.Windows.Controls.UserControl
{
    public MarkupFlowDocument()
    {
        // Loads the companion XAML layout; without this call the control has no content or named
        // elements.
        InitializeComponent();
    }
}
