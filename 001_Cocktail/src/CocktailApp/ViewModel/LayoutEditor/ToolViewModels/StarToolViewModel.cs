/*
 * Creates star layers by dragging a rectangle, filling each new StarLayer from the dragged bounds
 * and the star settings of a StarTool model.
 */
using System.Windows;
using System.Windows.Input;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace Cocktail.ViewModel.LayoutEditor;

public class StarToolViewModel : RectangleToolViewModel
{
    private StarTool _model;

    /// <summary>
    /// The inner percentages come from the property collection, and the casts require those entries
    /// to hold doubles. Point count, stroke thickness and brushes are read directly from _model
    /// instead.
    /// </summary>
    protected double InnerWidthPercent
    {
        get { return (double)Properties["InnerWidthPercent"].Value; }
        set { Properties["InnerWidthPercent"].Value = value; }
    }

    protected double InnerHeightPercent
    {
        get { return (double)Properties["InnerHeightPercent"].Value; }
        set { Properties["InnerHeightPercent"].Value = value; }
    }

    protected override void Init()
    {
        ShortcutKey = new KeyGesture(Key.F4, ModifierKeys.Shift);
        Name = "Star Tool";
        Description = "Star Tool: Create Star layers by clicking and dragging." + "\n" +
            "Shortcut key: " + ShortcutKey.DisplayString;
        Icon = Application.Current.Resources["Path_StarTool"] as System.Windows.Media.Geometry;
        _model = new StarTool();
        Properties = new PropertyCollection(_model, UndoManager.NullContext);
    }

    public StarToolViewModel(LayoutViewModel layout) : base(layout)
    {
    }


    /// <summary>
    /// Stroke and fill are cloned, so the created layer holds its own brush holders rather than the
    /// tool's instances.
    /// </summary>
    protected override BaseRectangleLayer CreateLayer()
    {
        var layer = new StarLayer
        {
            Left = this.Left,
            Top = this.Top,
            Width = this.Width,
            Height = this.Height,
            InnerWidthPercent = this.InnerWidthPercent,
            InnerHeightPercent = this.InnerHeightPercent,
            Points = this._model.Points,
            StrokeThickness = _model.StrokeThickness
        };
        var stroke = (Cocktail.Model.BrushModel.BrushHolder)_model.Stroke.Brush.Clone();
        layer.Stroke = stroke;
        var fill = (Cocktail.Model.BrushModel.BrushHolder)_model.Fill.Brush.Clone();
        layer.Fill = fill;
        return layer;
    }
}
