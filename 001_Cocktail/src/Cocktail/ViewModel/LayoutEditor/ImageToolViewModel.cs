/*
 * Image drawing tool: the rectangle-tool base supplies the drawn bounds, and CreateLayer builds an
 * ImageLayer from them. It adds the file, stretch and stretch-direction settings held in an
 * ImageTool, which Init creates along with the F2 shortcut, text, icon and property collection.
 */
using Cocktail.Model;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Layers;
using Cocktail.Model.Tools;


using Velmetix.Core;
using Velmetix.Core.Undo;


namespace Cocktail.ViewModel.LayoutEditor
{
    public class ImageToolViewModel : RectangleToolViewModel
    {
        ImageTool imageTool;

        #region Constructor
        public ImageToolViewModel(LayoutViewModel layout)
            : base(layout)
        {
        }
        #endregion

        #region Initialization
        protected override void Init()
        {
            ShortcutKey = new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F2, System.Windows.Input.ModifierKeys.None, "[");
            Name = "Image";
            Description = "Creates an image layer.  Keyboard Shortcut: " + ShortcutKey.DisplayString;
            Icon = System.Windows.Application.Current.Resources["ImageToolPath"] as System.Windows.Media.Geometry;
            imageTool = new ImageTool();

            Properties = new PropertyCollection(imageTool, UndoManager.NullContext);
        }
        #endregion

        #region CreateLayer
        protected override BaseRectangleLayer CreateLayer()
        {
            // The layer gets the result of Clone on the file link, cast back to
            // DataLink<FilePath>, rather than the tool's own link; Stretch and StretchDirection
            // are assigned as they are.
            return new ImageLayer
            {
                Left = Left,
                Top = Top,
                Width = Width,
                Height = Height,
                FileName = (DataLink<FilePath>)imageTool.FileName.Clone(),
                Stretch = imageTool.Stretch,
                StretchDirection = imageTool.StretchDirection
            };
        }
        #endregion
    }
}
