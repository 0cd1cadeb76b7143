/*
 * Tool command that draws a text-outline layer. Initialize sets the tool's display keys and icon,
 * and exposes a settings object through a property collection. CreateLayer later builds a
 * TextGeometryLayer from the rectangle the base command tracks plus those settings, both reading
 * the same field.
 */
using Cocktail.Model;
using Cocktail.Model.Layers;

namespace App.Views;

   public sealed class DistributeTool : CreateShapeLayerCommand
   {
       private Cocktail.Model.Tools.TextGeometryTool _textGeometryTool;

       public DistributeTool(LayoutViewModel layoutVM) : base(layoutVM)
       {
       }

       protected override void Initialize()
       {
           Name = "AddTextGeometryLayerToolName";
           Description = "AddTextGeometryLayerToolDescription";
           Icon = System.Windows.Application.Current.Resources["AddTextGeometryLayerToolIcon"] as System.Windows.Media.Geometry;

           // The properties panel edits this instance, so values chosen before drawing are what
           // CreateLayer copies into the new layer.
           _textGeometryTool = new Cocktail.Model.Tools.TextGeometryTool();
           Properties = new Velmetix.Core.PropertyCollection(_textGeometryTool, Velmetix.Core.Undo.UndoManager.NullContext);
       }

       protected override BaseRectangleLayer CreateLayer()
       {
           TextGeometryLayer layer = new()
           {
               Left = Left,
               Top = Top,
               Width = GetWidth(),
               Height = GetHeight(),
               Text = _textGeometryTool.Text,
               FontStyle = _textGeometryTool.FontStyle,
               FontWeight = _textGeometryTool.FontWeight,
               FontStretch = _textGeometryTool.FontStretch,
               FontSize = _textGeometryTool.FontSize,
               Font = _textGeometryTool.Font,
           };

           // Each brush goes through Clone before assignment, so the layer receives the clone's
           // result rather than the tool's own brush instance.
           Cocktail.Model.BrushModel.BrushHolder holder = (Cocktail.Model.BrushModel.BrushHolder)_textGeometryTool.Stroke.Brush.Clone();
           layer.Stroke = holder;

           holder = (Cocktail.Model.BrushModel.BrushHolder)_textGeometryTool.Fill.Brush.Clone();
           layer.Fill = holder;

           holder = (Cocktail.Model.BrushModel.BrushHolder)_textGeometryTool.Background.Brush.Clone();
           layer.Background = holder;
           return layer;
       }
   }
