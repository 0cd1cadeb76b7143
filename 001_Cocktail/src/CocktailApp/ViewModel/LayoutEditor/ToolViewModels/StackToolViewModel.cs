/*
 * Creates stack layers by dragging a rectangle. CreateLayer builds a StackLayer from the dragged
 * Left, Top, Width and Height plus the orientation held in the tool's own settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class StackToolViewModel : RectangleToolViewModel
{
    private StackTool _model;

    /// <summary>
    /// Reads and writes the "Orientation" entry of the property collection, which wraps the
    /// StackTool model created in Init. The cast requires that entry to hold an Orientation.
    /// </summary>
    protected Orientation Orientation
    {
        get { return (Orientation)Properties["Orientation"].Value; }
        set { Properties["Orientation"].Value = value; }
    }

    protected override void Init()
    {
        ShortcutKey = new KeyGesture(Key.F8, ModifierKeys.None);
        Name = "Stack Tool";
        Description = "Stack Tool: Create Stack layers by clicking and dragging." + "\n" +
            "Shortcut key: " + ShortcutKey.DisplayString;
        Icon = Application.Current.Resources["Path_StackTool"] as System.Windows.Media.Geometry;
        _model = new StackTool();
        Properties = new PropertyCollection(_model, UndoManager.NullContext);
    }

    public StackToolViewModel(LayoutViewModel layout) : base(layout)
    {
    }

    protected override BaseRectangleLayer CreateLayer()
    {
        return new StackLayer
        {   
            Left = this.Left,
            Top = this.Top,
            Width = this.Width,
            Height = this.Height,
            Orientation = this.Orientation
        };
    }
}
