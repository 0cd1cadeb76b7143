/*
 * Gives the property grid a list holding the selected layer's manipulator. A warp layer uses its
 * points manipulator while warping is not suspended; any other selection gives an empty list.
 */
using Cocktail.ViewModel;
using Cocktail.ViewModel.LayoutEditor;
using System.Globalization;
using System.Windows.Data;

namespace Cocktail
{

   public class SelectedItemToManipulatorListConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // The outer test requires Manipulator to be set, so a warp layer without one gives an
         // empty list even when it has a PointsManipulator.
         if (value is LayerViewModel container
            && container.Manipulator != null)
         {  //A warped layer edits its points manipulator unless warping is suspended.
            if (container is WarpLayerViewModel warp
               && !warp.SuspendWarp
               && warp.PointsManipulator != null)
               return new List<object>() { warp.PointsManipulator };
            else if (container.Manipulator != null)
               return new List<object>() { container.Manipulator };
            else
               return new List<object>();
         }
         else
            return new List<object>();
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
