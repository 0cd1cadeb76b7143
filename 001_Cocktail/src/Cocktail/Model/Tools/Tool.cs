/*
 * Nine tool classes, each deriving from ModelBase, hold the settings for one drawing tool in
 * private fields with starting defaults. Every property is a plain get and set over its field, so
 * a read returns the last value assigned, with no checking, clamping or conversion in these
 * classes. Each property carries an attribute with a display label and often an editor template
 * name or a range, and those attributes are metadata for whatever code reads them. Top, Left,
 * Width and Height recur in every class, start at zero and carry ReadOnly = true.
 */
using Velmetix.Core;


namespace Cocktail.Model.Tools
{

    /// <summary>
    /// Holds a data string, stretch settings, foreground and background brushes and a border flag.
    /// A new instance starts with empty data, uniform stretch in both directions, black on white,
    /// and the border on.
    /// </summary>
    public class QrCodeTool : ModelBase
    {
        /// <summary>
        /// The bounds fields start at zero, so a fresh tool describes an empty box at the origin
        /// until other code assigns them.
        /// </summary>
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// Starts as an empty string rather than null, so Data stays non-null unless someone
        /// assigns null.
        /// </summary>
        private string _data = string.Empty;
        /// <summary>
        /// In WPF terms, Uniform keeps the content's aspect ratio while fitting its box, and
        /// StretchDirection.Both lets it grow as well as shrink.
        /// </summary>
        private System.Windows.Media.Stretch _stretch = System.Windows.Media.Stretch.Uniform;
        private System.Windows.Controls.StretchDirection _stretchDirection = System.Windows.Controls.StretchDirection.Both;
        /// <summary>
        /// A WPF Brush is assigned straight to a BrushHolder field, which compiles only because
        /// BrushHolder has an implicit conversion from that brush type.
        /// </summary>
        private BrushModel.BrushHolder _foreground = System.Windows.Media.Brushes.Black;
        private BrushModel.BrushHolder _background = System.Windows.Media.Brushes.White;
        /// <summary>
        /// The border is on by default, unlike every other boolean setting here except ShrinkToFit.
        /// </summary>
        private bool _border = true;
        public QrCodeTool() { }
        /// <summary>
        /// ReadOnly = true is attribute metadata only. The C# setter below still accepts writes, so
        /// the flag affects only code that inspects the attribute.
        /// </summary>
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// Unlike most properties here, this attribute names no editor template, only a label.
        /// </summary>
        [StringProperty("Data")]
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }
        /// <summary>
        /// The enum type is passed to the attribute so that code reading it can list the enum's
        /// values.
        /// </summary>
        [EnumProperty("Stretch", typeof(System.Windows.Media.Stretch))]
        public System.Windows.Media.Stretch Stretch
        {
            get { return _stretch; }
            set { _stretch = value; }
        }
        [EnumProperty("Stretch Direction", typeof(System.Windows.Controls.StretchDirection))]
        public System.Windows.Controls.StretchDirection StretchDirection
        {
            get { return _stretchDirection; }
            set { _stretchDirection = value; }
        }
        /// <summary>
        /// The brush editor name is spelled ToolBarBrushTemplate, with a capital B, while the unit
        /// editor is ToolbarUnitTemplate. These are plain strings, so each spelling must be kept
        /// exactly as written.
        /// </summary>
        [BrushProperty("Foreground", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Foreground
        {
            get { return _foreground; }
            set { _foreground = value; }
        }
        [BrushProperty("Background", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Background
        {
            get { return _background; }
            set { _background = value; }
        }
        /// <summary>
        /// Uses the general Property attribute with a BooleanTemplate editor name, since there is
        /// no dedicated boolean attribute type here.
        /// </summary>
        [Property("Border", Editor = "BooleanTemplate")]
        public bool Border
        {
            get { return _border; }
            set { _border = value; }
        }
    }

    /// <summary>
    /// Holds bounds, an outline thickness and two brushes for a rectangle tool. The defaults give a
    /// one-unit black outline with a transparent fill, so a new shape shows only its edge.
    /// </summary>
    public class RectangleTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// The stroke thickness starts at 1 rather than 0, so the outline is drawn at a nonzero
        /// width from the start.
        /// </summary>
        private double _strokeThickness = 1;
        private BrushModel.BrushHolder _stroke = System.Windows.Media.Brushes.Black;
        private BrushModel.BrushHolder _fill = System.Windows.Media.Brushes.Transparent;
        public RectangleTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// Stroke thickness uses the same unit attribute as the bounds but without ReadOnly, so it
        /// is the only unit-typed value here that the attribute leaves editable.
        /// </summary>
        [UnitProperty("Stroke Thickness", Editor = "ToolbarUnitTemplate")]
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { _strokeThickness = value; }
        }
        [BrushProperty("Stroke", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Stroke
        {
            get { return _stroke; }
            set { _stroke = value; }
        }
        [BrushProperty("Fill", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
    }

    /// <summary>
    /// The fields, defaults and attributes are the same as in RectangleTool, but the two types
    /// share nothing beyond ModelBase. A change meant for both must be made in each.
    /// </summary>
    public class ShapeTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        private double _strokeThickness = 1;
        private BrushModel.BrushHolder _stroke = System.Windows.Media.Brushes.Black;
        private BrushModel.BrushHolder _fill = System.Windows.Media.Brushes.Transparent;
        public ShapeTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        [UnitProperty("Stroke Thickness", Editor = "ToolbarUnitTemplate")]
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { _strokeThickness = value; }
        }
        [BrushProperty("Stroke", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Stroke
        {
            get { return _stroke; }
            set { _stroke = value; }
        }
        [BrushProperty("Fill", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
    }

    /// <summary>
    /// Holds only bounds and an orientation, with no brushes or stroke, for a stack tool.
    /// </summary>
    public class StackTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// Defaults to Horizontal, so a new stack lays out along the horizontal axis unless
        /// changed.
        /// </summary>
        private System.Windows.Controls.Orientation _orientation = System.Windows.Controls.Orientation.Horizontal;
        public StackTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// As with the other enum properties, typeof hands the attribute the enum so its values can
        /// be enumerated for a picker.
        /// </summary>
        [EnumProperty("Orientation", typeof(System.Windows.Controls.Orientation))]
        public System.Windows.Controls.Orientation Orientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }
    }

    /// <summary>
    /// Extends the rectangle-style settings with inner proportions and a point count. With the
    /// defaults, a new star has 5 points, inner proportions of 0.4, a one-unit black outline and a
    /// transparent fill.
    /// </summary>
    public class StarTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// The inner width and height are stored on a 0 to 1 scale despite the % in their labels,
        /// so the default 0.4 stands for 40 percent.
        /// </summary>
        private double _innerWidthPercent = 0.4;
        private double _innerHeightPercent = 0.4;
        /// <summary>
        /// Five points is the default and lies inside the attribute's range of 3 to 1000.
        /// </summary>
        private int _points = 5;
        private double _strokeThickness = 1;
        private BrushModel.BrushHolder _stroke = System.Windows.Media.Brushes.Black;
        private BrushModel.BrushHolder _fill = System.Windows.Media.Brushes.Transparent;
        public StarTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// The 0 to 1 bounds exist only in the attribute. The setter stores any double, so a value
        /// like 1.5 assigned from code is kept as is.
        /// </summary>
        [RangedFloatProperty("% Inner Width", Min = 0, Max = 1)]
        public double InnerWidthPercent
        {
            get { return _innerWidthPercent; }
            set { _innerWidthPercent = value; }
        }
        [RangedFloatProperty("% Inner Height", Min = 0, Max = 1)]
        public double InnerHeightPercent
        {
            get { return _innerHeightPercent; }
            set { _innerHeightPercent = value; }
        }
        /// <summary>
        /// As with the inner proportions, the 3 to 1000 range is attribute metadata and the setter
        /// does not enforce it.
        /// </summary>
        [RangedIntProperty("Points", Min = 3, Max = 1000)]
        public int Points
        {
            get { return _points; }
            set { _points = value; }
        }
        [UnitProperty("Stroke Thickness", Editor = "ToolbarUnitTemplate")]
        public double StrokeThickness
        {
            get { return _strokeThickness; }
            set { _strokeThickness = value; }
        }
        [BrushProperty("Stroke", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Stroke
        {
            get { return _stroke; }
            set { _stroke = value; }
        }
        [BrushProperty("Fill", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
    }

    /// <summary>
    /// Holds bounds, a file path and stretch settings for an SVG tool. The stretch defaults match
    /// QrCodeTool.
    /// </summary>
    public class SvgTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// Each tool gets its own new FilePath instance, so FileName is non-null from construction
        /// and is not shared between tools.
        /// </summary>
        private FilePath _fileName = new FilePath();
        private System.Windows.Media.Stretch _stretch = System.Windows.Media.Stretch.Uniform;
        private System.Windows.Controls.StretchDirection _stretchDirection = System.Windows.Controls.StretchDirection.Both;
        public SvgTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// The filter uses the description|pattern pair format of WPF and WinForms file dialogs.
        /// Here that gives two entries, SVG files and all files, and OpenMode = true marks the path
        /// as one to open rather than save.
        /// </summary>
        [FilePathProperty("Svg File", Filter = "Svg Files|*.svg|All Files|*.*", OpenMode = true)]
        public FilePath FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        [EnumProperty("Stretch", typeof(System.Windows.Media.Stretch))]
        public System.Windows.Media.Stretch Stretch
        {
            get { return _stretch; }
            set { _stretch = value; }
        }
        [EnumProperty("Stretch Direction", typeof(System.Windows.Controls.StretchDirection))]
        public System.Windows.Controls.StretchDirection StretchDirection
        {
            get { return _stretchDirection; }
            set { _stretchDirection = value; }
        }
    }

    /// <summary>
    /// Carries the same text and font settings as TextTool, but replaces Foreground with separate
    /// Stroke and Fill brushes and adds ShrinkToFit.
    /// </summary>
    public class TextGeometryTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        private string _text = "Text";
        /// <summary>
        /// A new FontFamily is created for every instance. The default text is "Text" in Arial at
        /// size 50.
        /// </summary>
        private System.Windows.Media.FontFamily _font = new System.Windows.Media.FontFamily("Arial");
        private double _fontSize = 50;
        /// <summary>
        /// Style, weight and stretch are kept as names such as "Normal" or "Bold" rather than WPF
        /// structs, so any code needing real FontStyle, FontWeight or FontStretch values has to
        /// convert these strings.
        /// </summary>
        private string _fontStyle = "Normal";
        private string _fontWeight = "Normal";
        private string _fontStretch = "Normal";
        /// <summary>
        /// Shrink-to-fit starts enabled.
        /// </summary>
        private bool _shrinkToFit = true;
        /// <summary>
        /// The default transparent stroke and black fill give solid black glyphs with no outline on
        /// a transparent background.
        /// </summary>
        private BrushModel.BrushHolder _stroke = System.Windows.Media.Brushes.Transparent;
        private BrushModel.BrushHolder _fill = System.Windows.Media.Brushes.Black;
        private BrushModel.BrushHolder _background = System.Windows.Media.Brushes.Transparent;
        public TextGeometryTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        [StringProperty("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        [Property("Font", Editor = "FontSelectionTemplate")]
        public System.Windows.Media.FontFamily Font
        {
            get { return _font; }
            set { _font = value; }
        }
        /// <summary>
        /// Font size has its own attribute type rather than a unit attribute. It starts at 50 and
        /// has no range given here.
        /// </summary>
        [FontSizeProperty("Font Size")]
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        /// <summary>
        /// The editor names for style, weight and stretch each point to their own selection
        /// template, though all three store plain strings.
        /// </summary>
        [StringProperty("Font Style", Editor = "FontStyleSelectionTemplate")]
        public string FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; }
        }
        [StringProperty("Font Weight", Editor = "FontWeightSelectionTemplate")]
        public string FontWeight
        {
            get { return _fontWeight; }
            set { _fontWeight = value; }
        }
        [StringProperty("Font Stretch", Editor = "FontStretchSelectionTemplate")]
        public string FontStretch
        {
            get { return _fontStretch; }
            set { _fontStretch = value; }
        }
        /// <summary>
        /// Like Border in QrCodeTool, this uses the general Property attribute with the
        /// BooleanTemplate editor name.
        /// </summary>
        [Property("Shrink-To-Fit", Editor = "BooleanTemplate")]
        public bool ShrinkToFit
        {
            get { return _shrinkToFit; }
            set { _shrinkToFit = value; }
        }
        [BrushProperty("Stroke", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Stroke
        {
            get { return _stroke; }
            set { _stroke = value; }
        }
        [BrushProperty("Fill", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Fill
        {
            get { return _fill; }
            set { _fill = value; }
        }
        [BrushProperty("Background", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Background
        {
            get { return _background; }
            set { _background = value; }
        }
    }

    /// <summary>
    /// Has the same text and font settings and defaults as TextGeometryTool, but only Foreground
    /// and Background brushes, and no stroke or shrink-to-fit.
    /// </summary>
    public class TextTool : ModelBase
    {
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        private string _text = "Text";
        private System.Windows.Media.FontFamily _font = new System.Windows.Media.FontFamily("Arial");
        private double _fontSize = 50;
        private string _fontStyle = "Normal";
        private string _fontWeight = "Normal";
        private string _fontStretch = "Normal";
        /// <summary>
        /// The default foreground is black on a transparent background, the same visible result as
        /// TextGeometryTool's defaults.
        /// </summary>
        private BrushModel.BrushHolder _foreground = System.Windows.Media.Brushes.Black;
        private BrushModel.BrushHolder _background = System.Windows.Media.Brushes.Transparent;
        public TextTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        [StringProperty("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
        [Property("Font", Editor = "FontSelectionTemplate")]
        public System.Windows.Media.FontFamily Font
        {
            get { return _font; }
            set { _font = value; }
        }
        [FontSizeProperty("Font Size")]
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        [StringProperty("Font Style", Editor = "FontStyleSelectionTemplate")]
        public string FontStyle
        {
            get { return _fontStyle; }
            set { _fontStyle = value; }
        }
        [StringProperty("Font Weight", Editor = "FontWeightSelectionTemplate")]
        public string FontWeight
        {
            get { return _fontWeight; }
            set { _fontWeight = value; }
        }
        [StringProperty("Font Stretch", Editor = "FontStretchSelectionTemplate")]
        public string FontStretch
        {
            get { return _fontStretch; }
            set { _fontStretch = value; }
        }
        [BrushProperty("Foreground", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Foreground
        {
            get { return _foreground; }
            set { _foreground = value; }
        }
        [BrushProperty("Background", Editor = "ToolBarBrushTemplate")]
        public BrushModel.BrushHolder Background
        {
            get { return _background; }
            set { _background = value; }
        }
    }
    
    /// <summary>
    /// Holds bounds plus a grid size of rows and columns for a warp tool.
    /// </summary>
    public class WarpTool : ModelBase
    {
        /// <summary>
        /// nameof yields "Rows" and "Columns", so these constants give the property names as
        /// strings and stay correct if the properties are renamed through the compiler.
        /// </summary>
        public const string WarpToolPropRows = nameof(Rows);
        public const string WarpToolPropColumns = nameof(Columns);
        private double _top = 0;
        private double _left = 0;
        private double _width = 0;
        private double _height = 0;
        /// <summary>
        /// Both counts start at 1, so a new warp grid is a single cell.
        /// </summary>
        private int _rows = 1;
        private int _columns = 1;
        public WarpTool() { }
        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Top
        {
            get { return _top; }
            set { _top = value; }
        }
        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Left
        {
            get { return _left; }
            set { _left = value; }
        }
        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }
        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }
        /// <summary>
        /// The attribute sets a minimum of 1 and no maximum, and the setter itself accepts any int,
        /// including 0 or negatives.
        /// </summary>
        [RangedIntProperty("Rows", Min = 1)]
        public int Rows
        {
            get { return _rows; }
            set { _rows = value; }
        }
        [RangedIntProperty("Columns", Min = 1)]
        public int Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }
    }

}
