/*
 * Creates SVG layers by dragging a rectangle, copying the file name, stretch and stretch direction
 * from an SvgTool model into each new SvgLayer.
 */
using System.Windows;
using System.Windows.Input;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class SvgToolViewModel : RectangleToolViewModel
{
    private SvgTool _model;

    protected override void Init()
    {
        ShortcutKey = new KeyGesture(Key.F2, ModifierKeys.Shift);
        Name = "Svg Tool";
        Description = "Svg Tool: Create Svg layers by clicking and dragging." + "\n" +
            "Shortcut key: " + ShortcutKey.DisplayString;
        Icon = Application.Current.Resources["Path_SvgTool"] as System.Windows.Media.Geometry;
        _model = new SvgTool();
        Properties = new PropertyCollection(_model, UndoManager.NullContext);
    }

    public SvgToolViewModel(LayoutViewModel layout) : base(layout)
    {
    }

    /// <summary>
    /// The file name is cloned, so the layer does not share that object with the tool's settings;
    /// the stretch values are copied as they stand.
    /// </summary>
    protected override BaseRectangleLayer CreateLayer()
    {
        return new SvgLayer
        {
            Left = this.Left,
            Top = this.Top,
            Width = this.Width,
            Height = this.Height,
            FileName = _model.FileName.Clone(),
            Stretch = _model.Stretch,
            StretchDirection = _model.StretchDirection
        };
    }
}
