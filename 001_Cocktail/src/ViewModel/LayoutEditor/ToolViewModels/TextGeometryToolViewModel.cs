/*
 * Creates text geometry layers by dragging a rectangle. Each new TextGeometryLayer takes the
 * dragged bounds plus the text, font and shrink-to-fit settings of a TextGeometryTool model.
 */
using System.Windows;
using System.Windows.Input;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class TextGeometryToolViewModel : RectangleToolViewModel
{
    private TextGeometryTool _model;

    /// <summary>
    /// Properties is bound to UndoManager.NullContext, not to the layout's undo context, and wraps
    /// the same model instance that CreateLayer reads.
    /// </summary>
    protected override void Init()
    {
        ShortcutKey = new KeyGesture(Key.F1, ModifierKeys.Shift);
        Name = "Text Geometry Tool";
        Description = "Text Geometry Tool: Create Text Geometry layers by clicking and dragging." + "\n" +
            "Shortcut key: " + ShortcutKey.DisplayString;
        Icon = Application.Current.Resources["Path_TextGeometryTool"] as System.Windows.Media.Geometry;
        _model = new TextGeometryTool();
        Properties = new PropertyCollection(_model, UndoManager.NullContext);
    }

    public TextGeometryToolViewModel(LayoutViewModel layout) : base(layout)
    {
    }

    /// <summary>
    /// Text and font settings are assigned directly. Stroke, fill and background are cloned, so
    /// each layer holds its own brush holders rather than the tool's instances.
    /// </summary>
    protected override BaseRectangleLayer CreateLayer()
    {
        var layer = new TextGeometryLayer
        {
            Left = this.Left,
            Top = this.Top,
            Width = this.Width,
            Height = this.Height,
            Text = _model.Text,
            FontStyle = _model.FontStyle,
            FontWeight = _model.FontWeight,
            FontStretch = _model.FontStretch,
            FontSize = _model.FontSize,
            Font = _model.Font,
            ShrinkToFit = _model.ShrinkToFit
        };
        var stroke = (Cocktail.Model.BrushModel.BrushHolder)_model.Stroke.Brush.Clone();
        layer.Stroke = stroke;
        var fill = (Cocktail.Model.BrushModel.BrushHolder)_model.Fill.Brush.Clone();
        layer.Fill = fill;
        var background = (Cocktail.Model.BrushModel.BrushHolder)_model.Background.Brush.Clone();
        layer.Background = background;
        return layer;
    }
}
