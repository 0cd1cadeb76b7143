/*
 * Holds the settings for the image-sheet exporter, an Exporter that also implements
 * ImageSheetSettings, with each property reading and writing a private field directly. The
 * attribute on each property gives its label and, where set, an editor template, limits, a default
 * directory or a token scope. The setters check nothing, so code that assigns Columns = 0 or Scale
 * = 5.0 keeps that value. Object-valued settings such as the encoder, the row offsets and the
 * command-line options are created per instance by field initialisers.
 */
using System.Windows;
using System.Windows.Ink;

using Velmetix.Core;

using Encoder = Cocktail.Model.Encoders.Encoder;
using PointModel = Cocktail.Model.BrushModel.PointModel;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Image-sheet export tool.
    /// </summary>
    public class ImageSheetExporter : Exporter, ImageSheetSettings
    {
        /// <summary>
        /// The folder is cast from an empty string, so a new exporter starts with no folder. The
        /// attribute names ProjectRoot as its DefaultDirectory.
        /// </summary>
        private FilePath m_exportFolder = ( FilePath )string.Empty;
        /// <summary>
        /// This initial pattern is the same one ImagesExporter starts from.
        /// </summary>
        private string m_fileNamePattern = AF("JiojqPlhP6CVhxbqnCy+NA==");

        private Encoder m_encoder = new Encoder();

        /// <summary>
        /// This field backs ExportBacks even though its name differs.
        /// </summary>
        private bool m_includeBacks;
        private bool m_duplexMode;
        /// <summary>
        /// This field backs RemoveBleed despite its name.
        /// </summary>
        private bool m_removeBorders;
        private bool m_drawCutLines;

        /// <summary>
        /// Columns and Rows start at 1, the lowest value their RangedIntProperty attributes allow.
        /// </summary>
        private int m_columns = 1;
        private int m_rows = 1;

        private ExportSortType m_sortType;
        /// <summary>
        /// MaxItems starts at 0, which is also the attribute's Min. No Max is given.
        /// </summary>
        private int m_maxItems = 0;
        private string m_language = null;
        private double m_scale = 1.0;

        private RotationType m_rotateLandscape;
        private double m_horizontalMargin;  // In inches.
        private double m_verticalMargin;  // In inches.
        private double m_gap;  // In inches.

        /// <summary>
        /// Each offset is a separate PointModel at the origin, created for each exporter instance,
        /// so two new exporters do not start with a shared offset object.
        /// </summary>
        private PointModel m_firstRowOffset = new PointModel() { X = 0.0, Y = 0.0 };
        private PointModel m_oddRowOffset = new PointModel() { X = 0.0, Y = 0.0 };
        private PointModel m_evenRowOffset = new PointModel() { X = 0.0, Y = 0.0 };

        private CommandLineOptions m_commandLine = new CommandLineOptions();

        public ImageSheetExporter() { }

        [FolderProperty( "Export Folder", DefaultDirectory = "ProjectRoot" )]
        public FilePath ExportFolder
        {
            get { return m_exportFolder; }
            set { m_exportFolder = value; }
        }

        /// <summary>
        /// When DescribeTokens is called with TokenScope.Sheet, it takes its non-Image branches and
        /// leaves out the data-source column header list.
        /// </summary>
        [FilePathPatternProperty( "File Name Pattern", Scope = TokenScope.Sheet )]
        public string FileNamePattern
        {
            get { return m_fileNamePattern; }
            set { m_fileNamePattern = value; }
        }

        [Property( "Encoder", Editor = "EncoderTemplate", ExtendedEditor = "ExtendedEncoderTemplate" )]
        public Encoder Encoder
        {
            get { return m_encoder; }
            set { m_encoder = value; }
        }

        /// <summary>
        /// Min and Max exist only as attribute metadata, and this setter stores whatever value it
        /// is given.
        /// </summary>
        [RangedIntProperty( "Columns", Min = 1, Max = 1024 )]
        public int Columns
        {
            get { return m_columns; }
            set { m_columns = value; }
        }

        [RangedIntProperty( "Rows", Min = 1, Max = 1024 )]
        public int Rows
        {
            get { return m_rows; }
            set { m_rows = value; }
        }

        [Property( "Export Backs", Editor = "BooleanTemplate" )]
        public bool ExportBacks
        {
            get { return m_includeBacks; }
            set { m_includeBacks = value; }
        }

        [Property( "Duplex Mode", Editor = "BooleanTemplate" )]
        public bool DuplexMode
        {
            get { return m_duplexMode; }
            set { m_duplexMode = value; }
        }

        [Property( "Remove Bleed", Editor = "BooleanTemplate" )]
        public bool RemoveBleed
        {
            get { return m_removeBorders; }
            set { m_removeBorders = value; }
        }

        [Property( "Draw Cut Lines", Editor = "BooleanTemplate" )]
        public bool DrawCutLines
        {
            get { return m_drawCutLines; }
            set { m_drawCutLines = value; }
        }

        [EnumProperty( "Sort By", typeof( ExportSortType ) )]
        public ExportSortType SortBy
        {
            get { return m_sortType; }
            set { m_sortType = value; }
        }

        [RangedIntProperty( "Max Items", Editor = "StringTemplate", Min = 0 )]
        public int MaxItems
        {
            get { return m_maxItems; }
            set { m_maxItems = value; }
        }

        [Property( "Language", Editor = "LanguageSelectionTemplate" )]
        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        /// <summary>
        /// Scale starts at 1.0 and is edited through a percent template. The bounds of 0.1 to 2.0
        /// are attribute metadata only.
        /// </summary>
        [FloatProperty( "Scale", Editor = "PercentTemplate", Min = 0.1, Max = 2.0 )]
        public double Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        [EnumProperty( "Rotate Landscape Layouts", typeof( RotationType ) )]
        public RotationType RotateLandscape
        {
            get { return m_rotateLandscape; }
            set { m_rotateLandscape = value; }
        }

        [UnitProperty( "Horizontal Page Margin" )]
        public double HorizontalPageMargin
        {
            get { return m_horizontalMargin; }
            set { m_horizontalMargin = value; }
        }

        [UnitProperty( "Vertical Page Margin" )]
        public double VerticalPageMargin
        {
            get { return m_verticalMargin; }
            set { m_verticalMargin = value; }
        }

        [UnitProperty( "Image Spacing" )]
        public double ImageSpacing
        {
            get { return m_gap; }
            set { m_gap = value; }
        }

        [PointProperty( "First Row Offset" )]
        public PointModel FirstRowOffset
        {
            get { return m_firstRowOffset; }
            set { m_firstRowOffset = value; }
        }

        [PointProperty( "Odd Row Offset" )]
        public PointModel OddRowOffset
        {
            get { return m_oddRowOffset; }
            set { m_oddRowOffset = value; }
        }

        [PointProperty( "Even Row Offset" )]
        public PointModel EvenRowOffset
        {
            get { return m_evenRowOffset; }
            set { m_evenRowOffset = value; }
        }

        [Property( "Command Line Options", Editor = "ObjectTemplate", ExtendedEditor = "ExtendedObjectTemplate" )]
        public CommandLineOptions CommandLine
        {
            get { return m_commandLine; }
            set { m_commandLine = value; }
        }
    }
}
