/*
 * A drawing tool that turns a dragged rectangle into a PolygonLayer. Initialize builds a model
 * PolygonTool and exposes its settings through a PropertyCollection for editing. CreateLayer
 * copies the current side count, stroke thickness and brushes onto each new layer.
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
    public sealed class PolygonToolViewModel : BaseRectanglePolyToolViewModel
    {
        PolygonTool modelPolyTool = null!;

        public PolygonToolViewModel(LayoutViewModel parentLayersVM)
            : base(parentLayersVM)
        {
        }

        protected override void Initialize()
        {
            this.Name = "Polygon Tool";
            this.Description = "Lets you draw regular polygons";
            this.Icon = Application.Current.Resources["PolygonGeometry"] as System.Windows.Media.Geometry;

            this.modelPolyTool = new PolygonTool();
            this.Properties = new PropertyCollection(this.modelPolyTool, UndoManager.NullContext);
        }

        protected override BaseRectangleLayer CreateLayer()
        {
            var layer = new PolygonLayer()
            {
                Left = this.Left,
                Top = this.Top,
                Width = this.GetWidth(),
                Height = this.GetHeight(),
                Sides = this.modelPolyTool.Sides,
                StrokeThickness = this.modelPolyTool.StrokeThickness
            };

            // Each new layer gets a Clone of the tool's stroke and fill brushes rather than the
            // tool's own brush references.
            BrushHolder obj = (BrushHolder)this.modelPolyTool.Stroke.Brush.Clone();
            layer.Stroke = obj;
            obj = (BrushHolder)this.modelPolyTool.Fill.Brush.Clone();
            layer.Fill = obj;

            return layer;
        }
    }
}
