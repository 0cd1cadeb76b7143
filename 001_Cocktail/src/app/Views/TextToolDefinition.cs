/*
 * Defines a rectangle-drawing tool that produces text layers. Initialize sets the name,
 * description and icon, and creates a TextTool whose settings back Properties. CreateLayer builds
 * a TextLayer from the rectangle's position and size and from those text and font settings.
 */
namespace App.Views {
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Cocktail.Model;
    using Cocktail.Model.Layers;
    using Cocktail.Model.Tools;
    using Velmetix.Core;
    using Velmetix.Core.Undo;

    public sealed class TextToolDefinition : RectangleToolDefinition {
        private TextTool textTool;

        public TextToolDefinition(LayoutViewModel layout)
        : base(layout) {
        }

        #pragma warning disable
        protected override void Initialize() {
            Name = ResourceStrings.Lookup(66539160);
            Description = ResourceStrings.Lookup(66539144);
            Icon = Application.Current.Resources[ResourceStrings.Lookup(66539193)] as Geometry;
            textTool = new TextTool();
            Properties = new PropertyCollection(textTool, UndoManager.NullContext);
        }
        #pragma warning restore

        /// <summary>
        /// Initialize must have assigned textTool before any layer is created here.
        /// </summary>
        protected override BaseRectangleLayer CreateLayer()
        {
            var layer = new TextLayer() {
                Left = Left,
                Top = Top,
                Width = GetWidth(),
                Height = GetHeight(),
                Text = textTool.Text,
                FontStyle = textTool.FontStyle,
                FontWeight = textTool.FontWeight,
                FontStretch = textTool.FontStretch,
                FontSize = textTool.FontSize,
                Font = textTool.Font
            };

            // The foreground and background receive the results of Clone rather than the tool's
            // own brush references. Each result is cast to BrushHolder before it is assigned to
            // the layer.
            var brush = (Cocktail.Model.BrushModel.BrushHolder)textTool.Foreground.Brush.Clone();
            layer.Foreground = brush;

            brush = (Cocktail.Model.BrushModel.BrushHolder)textTool.Background.Brush.Clone();
            layer.Background = brush;

            return layer;
        }
    }
}
