/*
 * Provides the rectangle-drawing tool that places QR code layers. Initialize sets the tool's name,
 * description and icon and creates one QrCodeTool whose settings become the editable property set.
 * CreateLayer then builds each new layer from the rectangle the base class tracks plus those
 * settings.
 */
using Cocktail.Model;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;

using Velmetix.Core;
using Velmetix.Core.Undo;

using System.Windows;
using System.Windows.Media;

namespace App.Views
{
    public sealed class QrCodeToolItem : RectangleToolViewModel
    {
        private QrCodeTool _tool;

        public QrCodeToolItem(LayoutViewModel manager)
            : base(manager)
        {

        }

        protected override void Initialize()
        {
            this.Name = Cocktail.Properties.Resources.QrCodeToolViewModel_Name;
            this.Description = Cocktail.Properties.Resources.QrCodeToolViewModel_Description;
            this.Icon = Application.Current.Resources["qrCodeIcon"] as Geometry;

            _tool = new QrCodeTool();

            // The property collection edits _tool directly, with UndoManager.NullContext passed as
            // the undo context for these edits.
            this.Properties = new Velmetix.Core.PropertyCollection(_tool, UndoManager.NullContext);
        }

        protected override BaseRectangleLayer CreateLayer()
        {
            BrushModel.BrushHolder clone;

            QrCodeLayer layer = new QrCodeLayer()
            {
                Left = this.Left,
                Top = this.Top,
                Width = GetWidth(),
                Height = GetHeight(),
                Stretch = _tool.Stretch,
                StretchDirection = _tool.StretchDirection,
                Data = _tool.Data
            };

            // Each layer receives the Clone() result of the tool's brush holders, not the holders
            // themselves.
            clone = (BrushModel.BrushHolder)_tool.Foreground.Brush.Clone();
            layer.Foreground = clone;
            clone = (BrushModel.BrushHolder)_tool.Background.Brush.Clone();
            layer.Background = clone;
            return layer;
        }
    }
}
