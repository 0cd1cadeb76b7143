/*
 * Left-button tool that selects by clicking in the layout editor. While the tool is idle, a click
 * selects the layer under the mouse, or selects the layout itself when the click lands on
 * something that is neither a layer nor a manipulator. Cancel returns the tool to idle and
 * deactivates it.
 */
using System.Windows.Input;


namespace Cocktail.ViewModel.LayoutEditor;

public class SelectToolViewModel : ToolViewModel
{
    private SelectToolState toolState;

    public SelectToolViewModel( LayoutViewModel layout ) : base( layout )
    {
    }

    protected override void Init()
    {
        // The gesture binds Escape with no modifiers, and "S" is the DisplayString shown at the
        // end of the description.
        ShortcutKey = new KeyGesture(Key.Escape, ModifierKeys.None, "S");
        Name = Cocktail.Properties.Resources.SelectToolView_Name;
        Description = $"{Cocktail.Properties.Resources.SelectToolView_Description}\n{ShortcutKey.DisplayString}";
        Icon = System.Windows.Application.Current.Resources[ "Icon.Tool.Select" ] as System.Windows.Media.Geometry;
    }
    
    public SelectToolState ToolState
    {
        get => toolState;
        protected set
        {
            toolState = value;
            OnPropertyChanged(nameof(ToolState));
        }
    }

    public override void LeftButtonDown( System.Windows.Point point )
    {
        // Presses only select when the tool is idle; in any other state they are ignored.
        if( ToolState == SelectToolState.None )
        {
            // Hit-testing uses the WPF element directly under the mouse, not the passed point.
            // Nothing is selected when that element is null or is not a FrameworkElement.
            var element = Mouse.DirectlyOver as System.Windows.FrameworkElement;

            if( element != null )
            {
                if( element.DataContext is LayerViewModel layer )
                {
                    layer.IsSelected = true;
                }
                else if(! (element.DataContext is ManipulatorViewModel ) )
                {
                    // if we clicked something that is not a layer nor a manipulator, select the layout
                    m_layout.IsSelected = true;
                }
            }
        }
    }

    public override void LeftButtonUp( System.Windows.Point point )
    {
    }

    public override void MouseMove( System.Windows.Point point )
    {
    }

    public override void Cancel()
    {
        // Resetting to None lets the next press select again.
        ToolState = SelectToolState.None;
        IsActive = false;
    }
}
