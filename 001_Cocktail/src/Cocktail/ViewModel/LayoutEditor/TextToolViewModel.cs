/*
 * Defines the text drawing tool. Init sets up its F1 shortcut, display strings, icon and a
 * TextTool settings object. CreateLayer turns the rectangle held in the base class's Left, Top,
 * Width and Height into a new text layer that carries those settings.
 */
using System.Windows;
using System.Windows.Input;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;
using Velmetix.Core.Undo;
using Resources = Cocktail.Core.Resources;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class TextToolViewModel : RectangleToolViewModel
    {
        private TextTool textTool;

        public TextToolViewModel(LayoutViewModel layout) : base(layout)
        {
        }

        /// <summary>
        /// Description appends the shortcut's display string, so ShortcutKey has to be assigned
        /// before it.
        /// </summary>
        protected override void Init()
        {
            ShortcutKey = new(Key.F1, ModifierKeys.None, Resources.am);
            Name = Resources.av;
            Description = Resources.aw + ShortcutKey.DisplayString;
            Icon = Application.Current.Resources[Resources.ax] as System.Windows.Media.Geometry;
            textTool = new TextTool();
            // The settings collection is built over the TextTool instance with
            // UndoManager.NullContext rather than a layout's undo context.
            Properties = new Velmetix.Core.PropertyCollection(textTool, UndoManager.NullContext);
        }

        /// <summary>
        /// This reads textTool, so Init must have run first; both brush holders pass through
        /// Clone() instead of being assigned from the tool directly.
        /// </summary>
        protected override BaseRectangleLayer CreateLayer()
        {
            return new TextLayer
            {
                Left = Left,
                Top = Top,
                Width = Width,
                Height = Height,
                Text = textTool.Text,
                Foreground = (Model.BrushModel.BrushHolder)textTool.Foreground.Brush.Clone(),
                Background = (Model.BrushModel.BrushHolder)textTool.Background.Brush.Clone(),
                FontStyle = textTool.FontStyle,
                FontWeight = textTool.FontWeight,
                FontStretch = textTool.FontStretch,
                FontSize = textTool.FontSize,
                Font = textTool.Font
            };
        }
    }
}
