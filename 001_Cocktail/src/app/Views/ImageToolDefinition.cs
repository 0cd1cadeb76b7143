/*
 * Defines a rectangle-drawing tool that produces image layers. Initialize sets the name,
 * description and icon, and creates an ImageTool whose settings are exposed through Properties.
 * CreateLayer then copies the rectangle's position and size, plus those settings, into a new
 * ImageLayer.
 */
namespace App.Views {
    using System.Windows;
    using System.Windows.Media;
    using Cocktail.Model;
    using Cocktail.Model.Layers;
    using Cocktail.Model.Tools;
    using Velmetix.Core;
    using Velmetix.Core.Undo;

    public sealed class ImageToolDefinition : RectangleToolDefinition {
        private ImageTool imageTool;

        public ImageToolDefinition(LayoutViewModel layout)
        : base(layout) {
        }

        protected override void Initialize() {
            Name = ResourceStrings.Lookup(66532256);
            Description = ResourceStrings.Lookup(66532305);
            Icon = Application.Current.Resources[ResourceStrings.Lookup(66532301)] as Geometry;
            imageTool = new ImageTool();
            Properties = new PropertyCollection(imageTool, UndoManager.NullContext);
        }

        /// <summary>
        /// Initialize must have run first, because imageTool is only assigned there. FileName is
        /// passed through ToFilePath before it is stored.
        /// </summary>
        protected override BaseRectangleLayer CreateLayer() {
            return new ImageLayer() {
                Left = Left,
                Top = Top,
                Width = GetWidth(),
                Height = GetHeight(),
                FileName = imageTool.FileName.ToFilePath(),
                Stretch = imageTool.Stretch,
                StretchDirection = imageTool.StretchDirection
            };
        }
    }
}
