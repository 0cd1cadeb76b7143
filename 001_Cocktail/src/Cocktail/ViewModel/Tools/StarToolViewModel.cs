/*
 * Tool view model for drawing stars. It holds the star settings in a StarTool wrapped by a
 * property collection. TransformToDesign turns the drawn bounds and those settings into a new
 * StarLayer.
 */
using System.Windows;
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core;
using Velmetix.Core.Undo;

namespace App.Views
{
    public sealed class StarToolViewModel : PolyShapeToolVM
    {
        StarTool _Tool;

        public StarToolViewModel(LayoutViewModel layout) : base(layout) { }

        /// <summary>
        /// _Tool stays null until this runs, so TransformToDesign relies on it having run first.
        /// Icon is null when the resource is missing or is not a Geometry.
        /// </summary>
        protected override void Initialize()
        {
            Name = "Star Tool";
            Description = "Draw star";
            Icon = Application.Current.Resources["star_icon"] as System.Windows.Media.Geometry;

            _Tool = new StarTool();
            Properties = new PropertyCollection(_Tool, UndoManager.NullContext);
        }

        /// <summary>
        /// The stored value is unboxed straight to double, so the property must hold a double.
        /// </summary>
        protected double GetInnerWidthPercent()
        {
            return (double)Properties[nameof(StarTool.InnerWidthPercent)].Value;
        }

        protected void SetInnerWidthPercent(double value)
        {
            Properties[nameof(StarTool.InnerWidthPercent)].Value = value;
        }

        protected double GetInnerHeightPercent()
        {
            return (double)Properties[nameof(StarTool.InnerHeightPercent)].Value;
        }

        protected void SetInnerHeightPercent(double value)
        {
            Properties[nameof(StarTool.InnerHeightPercent)].Value = value;
        }

        /// <summary>
        /// Position and size come from the base tool. The inner percentages are read through
        /// Properties, while Points and StrokeThickness come straight from _Tool. Stroke and fill
        /// are cloned, so the layer holds its own BrushHolder instances instead of the tool's.
        /// </summary>
        protected override BaseRectangleLayer TransformToDesign()
        {
            StarLayer LayerModel = new StarLayer
            {
                Left = (DataLink<double>)Left,
                Top = (DataLink<double>)Top,
                Width = (DataLink<double>)GetWidth(),
                Height = (DataLink<double>)GetHeight(),
                InnerWidthPercent = (DataLink<double>)GetInnerWidthPercent(),
                InnerHeightPercent = (DataLink<double>)GetInnerHeightPercent(),
                Points = (DataLink<int>)_Tool.Points,
                StrokeThickness = (DataLink<double>)_Tool.StrokeThickness,
            };

            BrushHolder BackupBrush = (BrushHolder)_Tool.Stroke.Brush.Clone();
            LayerModel.Stroke = (DataLink<BrushHolder>)BackupBrush;
            BackupBrush = (BrushHolder)_Tool.Fill.Brush.Clone();
            LayerModel.Fill = (DataLink<BrushHolder>)BackupBrush;
            return LayerModel;
        }
    }
}
