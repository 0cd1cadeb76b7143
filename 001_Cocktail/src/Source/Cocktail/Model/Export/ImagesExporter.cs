/*
 * Holds the settings for exporting each image to its own file: an Exporter with a folder, a file
 * name pattern, an encoder and command-line options, plus backs, landscape rotation, bleed,
 * language and scale. Each property stores straight into its field with no validation. This class
 * has no sheet layout settings. Its FileNamePattern attribute sets no Scope, unlike the Sheet
 * scope used by ImageSheetExporter.
 */
using System.Windows;
using System.Windows.Ink;

using Velmetix.Core;

using Encoder = Cocktail.Model.Encoders.Encoder;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Tool to export all the images to a given folder.
    /// </summary>
    public class ImagesExporter : Exporter
    {
        private FilePath m_exportFolder = ( FilePath )string.Empty;
        /// <summary>
        /// This is the same initial pattern as ImageSheetExporter.
        /// </summary>
        private string m_fileNamePattern = AF("JiojqPlhP6CVhxbqnCy+NA==");
        private Encoder m_encoder = new Encoder();

        private bool m_includeBacks;
        private RotationType m_rotateLandscape;
        /// <summary>
        /// This field backs RemoveBleed despite its name.
        /// </summary>
        private bool m_removeBorders;
        private string m_language = null;
        private double m_scale = 1.0;

        private CommandLineOptions m_commandLine = new CommandLineOptions();

        public ImagesExporter() { }

        [FolderProperty( "Export Folder", DefaultDirectory = "ProjectRoot" )]
        public FilePath ExportFolder
        {
            get { return m_exportFolder; }
            set { m_exportFolder = value; }
        }

        [FilePathPatternProperty( "File Name Pattern" )]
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

        [Property( "Export Backs", Editor = "BooleanTemplate")]
        public bool ExportBacks
        {
            get { return m_includeBacks; }
            set { m_includeBacks = value; }
        }

        [EnumProperty( "Rotate Landscape Layouts", typeof( RotationType ) )]
        public RotationType RotateLandscape
        {
            get { return m_rotateLandscape; }
            set { m_rotateLandscape = value; }
        }

        [Property( "Remove Bleed", Editor = "BooleanTemplate" )]
        public bool RemoveBleed
        {
            get { return m_removeBorders; }
            set { m_removeBorders = value; }
        }

        [Property( "Language", Editor = "LanguageSelectionTemplate" )]
        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        /// <summary>
        /// The 0.1 to 2.0 bounds are attribute metadata only, and the setter stores any value.
        /// </summary>
        [FloatProperty( "Scale", Editor = "PercentTemplate", Min = 0.1, Max = 2.0 )]
        public double Scale
        {
            get { return m_scale; }
            set { m_scale = value; }
        }

        [Property( "Command Line Options", Editor = "ObjectTemplate", ExtendedEditor = "ExtendedObjectTemplate" )]
        public CommandLineOptions CommandLine
        {
            get { return m_commandLine; }
            set { m_commandLine = value; }
        }
    }
}
