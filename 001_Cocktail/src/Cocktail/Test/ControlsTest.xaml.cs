using System.Windows.Controls;

namespace Cocktail.Test;

/// <summary>
/// Interaction logic for ControlsTest.xaml
/// </summary>
public partial class ControlsTest : UserControl
{
   /// <summary>
   /// InitializeComponent must run before any named element is touched.
   /// </summary>
   public ControlsTest()
   {
      InitializeComponent();
   }
}
