/*
 * Holds the settings of the PSD export as attributed properties for the property editor. Each
 * setter only stores its value, with no change notification or cross-property logic. Compared with
 * PdfExporter, it has a single file-name pattern and no compression or PDF standard choice. CMYK
 * is off by default, and the colour profile is picked through the generic file-path attribute
 * instead of the CMYK-profile one. The colour profile, rendering intent and black point
 * compensation settings depend on ExportCMYK being true.
 */
using Velmetix.Core;
using ImageMagick;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System.Collections.Concurrent;
using System.IO;
using System.Numerics;

namespace Cocktail.Model.Export
{
    /// <summary>
    /// Export settings for project cards written as flat PSDs or Photoshop
    /// documents with layers.
    /// </summary>
    public class PsdExporter : Exporter
    {
        /// <summary>
        /// Built from an empty string through the implicit conversion, so RelativePath is empty,
        /// not null, and FullPath returns a value.
        /// </summary>
        private FilePath exportFolder = (FilePath)string.Empty;

        /// <summary>
        /// Has no Dependant attribute, since there is no grouping choice here.
        /// </summary>
        private string fileNamePattern = @"$ProjectName_$Name";

        private PsdLayerMode layerMode;
        private PsdBitDepth bitDepth;
        private ExportBackground background;
        private bool exportBacks;
        private RotationType rotateLandscape;
        private bool removeBleed;
        private string language;
        private double scale = 1;

        /// <summary>
        /// False by default, so the colour settings that depend on it start with their condition
        /// unmet.
        /// </summary>
        private bool exportCmyk;
        /// <summary>
        /// Null path until a profile is chosen, so FileExists reports false meanwhile.
        /// </summary>
        private FilePath colorProfile = new FilePath();
        /// <summary>
        /// Relative colorimetric intent and black point compensation are the starting values for
        /// CMYK output.
        /// </summary>
        private CmykRenderingIntent renderingIntent = CmykRenderingIntent.RelativeColorimetric;
        private bool blackPointCompensation = true;
        private CommandLineOptions commandLineOptions = new CommandLineOptions();

        public PsdExporter()
        {
        }

        [FolderProperty("Export Folder", DefaultDirectory = "ProjectRoot")]
        public FilePath ExportFolder
        {
            get => exportFolder;
            set
            {
                exportFolder = value;
            }
        }

        [FilePathPatternProperty("File Name Pattern")]
        public string FileNamePattern
        {
            get => fileNamePattern;
            set
            {
                fileNamePattern = value;
            }
        }

        [EnumProperty("Layer Mode", typeof(PsdLayerMode))]
        public PsdLayerMode LayerMode
        {
            get => layerMode;
            set
            {
                layerMode = value;
            }
        }

        [EnumProperty("Bit Depth", typeof(PsdBitDepth))]
        public PsdBitDepth BitDepth
        {
            get => bitDepth;
            set
            {
                bitDepth = value;
            }
        }

        [EnumProperty("Background", typeof(ExportBackground))]
        public ExportBackground Background
        {
            get => background;
            set
            {
                background = value;
            }
        }

        [Property("Export Backs", Editor = "BooleanTemplate")]
        public bool ExportBacks
        {
            get => exportBacks;
            set
            {
                exportBacks = value;
            }
        }

        [EnumProperty("Rotate Landscape Layouts", typeof(RotationType))]
        public RotationType RotateLandscape
        {
            get => rotateLandscape;
            set
            {
                rotateLandscape = value;
            }
        }

        [Property("Remove Bleed", Editor = "BooleanTemplate")]
        public bool RemoveBleed
        {
            get => removeBleed;
            set
            {
                removeBleed = value;
            }
        }

        [Property("Language", Editor = "LanguageSelectionTemplate")]
        public string Language
        {
            get => language;
            set
            {
                language = value;
            }
        }

        /// <summary>
        /// Stored as a factor with a default of 1 and bounded by the attribute to 0.1 through 2.0.
        /// </summary>
        [FloatProperty("Scale", Editor = "PercentTemplate", Min = 0.1, Max = 2.0)]
        public double Scale
        {
            get => scale;
            set
            {
                scale = value;
            }
        }

        [Property("Export CMYK", Editor = "BooleanTemplate")]
        public bool ExportCMYK
        {
            get => exportCmyk;
            set
            {
                exportCmyk = value;
            }
        }

        /// <summary>
        /// Uses FilePathPropertyAttribute and therefore the file-system editor template, which
        /// offers .icc and .icm files and starts in the ColorProfiles directory.
        /// </summary>
        [Dependant(nameof(ExportCMYK), true)]
        [FilePathProperty("Color Profile",
            Filter = "Color Profiles|*.icc;*.icm|All Files|*.*",
            OpenMode = true,
            DefaultDirectory = "ColorProfiles")]
        public FilePath ColorProfile
        {
            get => colorProfile;
            set
            {
                colorProfile = value;
            }
        }

        [EnumProperty("Rendering Intent", typeof(CmykRenderingIntent))]
        [Dependant(nameof(ExportCMYK), true)]
        public CmykRenderingIntent RenderingIntent
        {
            get => renderingIntent;
            set { renderingIntent = value; }
        }

        [Property("Black Point Compensation", Editor = "BooleanTemplate")]
        [Dependant(nameof(ExportCMYK), true)]
        public bool BlackPointCompensation
        {
            get => blackPointCompensation;
            set { blackPointCompensation = value; }
        }
        /// <summary>
        /// Nested options edited through the object template, with an extended editor for more
        /// detail, and a fresh instance for each new exporter.
        /// </summary>
        [Property("Command Line Options", Editor = "ObjectTemplate", ExtendedEditor = "ExtendedObjectTemplate")]
        public CommandLineOptions CommandLine
        {
            get => commandLineOptions;
            set { commandLineOptions = value; }
        }
    }
}
