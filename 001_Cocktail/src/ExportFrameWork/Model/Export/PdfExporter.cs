/*
 * Holds the settings of the PDF export as properties whose attributes tell the property editor how
 * to label, edit, range-check and relate each one. Most setters only store the value.
 * ComplianceTarget is the exception: choosing the PdfX4 target turns CMYK output and profile
 * embedding on. Dependant attributes tie a setting to another property having a given value. The
 * file and document name patterns follow FileGrouping, JPEG quality follows Jpeg compression, and
 * bit depth and dithering follow Lossless compression. The colour settings follow ExportCMYK.
 * Defaults come from the field initialisers.
 */
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Numerics;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ImageMagick;
using PdfFontResolveInfo = PdfSharp.Fonts.FontResolverInfo;
using PdfIFontResolver = PdfSharp.Fonts.IFontResolver;
using PdfFontResolveMarker = PdfSharp.Fonts.IFontResolverMarker;

namespace Cocktail.Model.Export
{
    public class PdfExporter : Exporter
    {
        /// <summary>
        /// Built from an empty string through the implicit conversion, so RelativePath is empty
        /// rather than null and FullPath returns a value. By contrast, colorProfile below starts
        /// with no path at all.
        /// </summary>
        private FilePath exportFolder = (FilePath)string.Empty;
        private PdfFileGrouping fileGrouping;

        /// <summary>
        /// Both name patterns start from the same placeholders; FilePathPatternPropertyAttribute
        /// checks each path segment of a pattern but does not expand it.
        /// </summary>
        private string fileNamePattern = @"$ProjectName_$Name";
        private string documentNamePattern = @"$ProjectName_$Name";

        private PsdLayerMode layerMode;
        private bool exportBacks;
        private RotationType rotateLandscape;
        private bool removeBleed;
        private string language;
        private double scale = 1;
        private PdfImageCompression compression;
        /// <summary>
        /// Backs Quality, which the attribute limits to 1 through 100.
        /// </summary>
        private int jpegQuality = 92;
        private PsdBitDepth bitDepth;
        private bool dither = false;
        private ExportBackground background;

        
        private bool mergeDuplicateLayerGraphics = true;

        private bool textAsText = true;
        private bool vectorGraphics = true;

        private PdfComplianceTarget complianceTarget;
        /// <summary>
        /// CMYK is on by default here, whereas PsdExporter starts with it off.
        /// </summary>
        private bool exportCmyk = true;
        private bool blackAsKOnly;
        /// <summary>
        /// Starts with a null path, so FileExists is false until a profile is chosen.
        /// </summary>
        private FilePath colorProfile = new FilePath();
        private CmykRenderingIntent renderingIntent = CmykRenderingIntent.RelativeColorimetric;
        private bool embedColorProfile = true;
        private bool blackPointCompensation = true;

        /// <summary>
        /// Each new exporter starts with its own CommandLineOptions instance.
        /// </summary>
        private CommandLineOptions commandLineOptions = new CommandLineOptions();
        public PdfExporter()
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

        [EnumProperty("File Grouping", typeof(PdfFileGrouping))]
        public PdfFileGrouping FileGrouping
        {
            get => fileGrouping;
            set
            {
                fileGrouping = value;
            }
        }

        /// <summary>
        /// Tied to the FilePerCard grouping, while DocumentNamePattern below is tied to
        /// SingleDocument.
        /// </summary>
        [Dependant(nameof(FileGrouping), PdfFileGrouping.FilePerCard)]
        [FilePathPatternProperty("File Name Pattern")]
        public string FileNamePattern
        {
            get => fileNamePattern;
            set
            {
                fileNamePattern = value;
            }
        }

        [Dependant(nameof(FileGrouping), PdfFileGrouping.SingleDocument)]
        [FilePathPatternProperty("Document Name Pattern")]
        public string DocumentNamePattern
        {
            get => documentNamePattern;
            set
            {
                documentNamePattern = value;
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


        [EnumProperty("Image Compression", typeof(PdfImageCompression))]
        public PdfImageCompression Compression
        {
            get => compression;
            set
            {
                compression = value;
            }
        }

        /// <summary>
        /// Edited with the string template but ranged as an integer from 1 to 100, and linked to
        /// the Jpeg compression value.
        /// </summary>
        [Dependant(nameof(Compression), PdfImageCompression.Jpeg)]
        [RangedIntProperty("JPEG Quality", Editor = "StringTemplate", Min = 1, Max = 100)]
        public int Quality
        {
            get => jpegQuality;
            set
            {
                jpegQuality = value;
            }
        }

        /// <summary>
        /// BitDepth and Dither below both depend on Lossless compression.
        /// </summary>
        [EnumProperty("Bit Depth", typeof(PsdBitDepth))]
        [Dependant(nameof(Compression), PdfImageCompression.Lossless)]
        public PsdBitDepth BitDepth
        {
            get => bitDepth;
            set
            {
                bitDepth = value;
            }
        }

        [Property("Dither Gradients", Editor = "BooleanTemplate")]
        [Dependant(nameof(Compression), PdfImageCompression.Lossless)]
        public bool Dither
        {
            get => dither;
            set
            {
                dither = value;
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


        [Property("Merge Duplicate Layer Graphics", Editor = "BooleanTemplate")]
        public bool MergeDuplicateLayerGraphics
        {
            get => mergeDuplicateLayerGraphics;
            set
            {
                mergeDuplicateLayerGraphics = value;
            }
        }

        [Property("Text as Text (vector)", Editor = "BooleanTemplate")]
        public bool TextAsText
        {
            get => textAsText;
            set { textAsText = value; }
        }

        [Property("Vector Graphics", Editor = "BooleanTemplate")]
        public bool VectorGraphics
        {
            get => vectorGraphics;
            set { vectorGraphics = value; }
        }


        [EnumProperty("PDF Standard", typeof(PdfComplianceTarget))]
        public PdfComplianceTarget ComplianceTarget
        {
            get => complianceTarget;
            set
            {
                complianceTarget = value;
                // The PdfX4 target switches ExportCMYK and EmbedColorProfile on. Their setters
                // raise no change notifications, so these two OnPropertyChanged calls are what
                // tell the editor to refresh them. Choosing any other target leaves both values as
                // they were.
                if (value == PdfComplianceTarget.PdfX4)
                {
                    ExportCMYK = true;
                    EmbedColorProfile = true;
                    OnPropertyChanged(nameof(ExportCMYK));
                    OnPropertyChanged(nameof(EmbedColorProfile));
                }
            }
        }

        /// <summary>
        /// Tied to the StandardPdf target; choosing PdfX4 forces it to true through the
        /// ComplianceTarget setter.
        /// </summary>
        [Property("Export CMYK", Editor = "BooleanTemplate")]
        [Dependant(nameof(ComplianceTarget), PdfComplianceTarget.StandardPdf)]
        public bool ExportCMYK
        {
            get => exportCmyk;
            set
            {
                exportCmyk = value;
            }
        }

        [Property("RGB Blacks as K-only (Text & Strokes)", Editor = "BooleanTemplate")]
        [Dependant(nameof(ExportCMYK), true)]
        public bool BlackAsKOnly
        {
            get => blackAsKOnly;
            set { blackAsKOnly = value; }
        }

        /// <summary>
        /// Uses the CMYK-profile attribute, which receives the ExportCMYK name and true as extra
        /// arguments. It offers .icc and .icm files and starts in the ColorProfiles directory.
        /// </summary>
        [Dependant(nameof(ExportCMYK), true)]
        [CmykProfileProperty("Color Profile", "ExportCMYK", true,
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

        /// <summary>
        /// Carries two Dependant attributes, on ExportCMYK being true and on the StandardPdf
        /// target, and the PdfX4 target forces it to true.
        /// </summary>
        [Property("Embed Color Profile", Editor = "BooleanTemplate")]
        [Dependant(nameof(ExportCMYK), true)]
        [Dependant(nameof(ComplianceTarget), PdfComplianceTarget.StandardPdf)]
        public bool EmbedColorProfile
        {
            get => embedColorProfile;
            set { embedColorProfile = value; }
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
        /// detail.
        /// </summary>
        [Property("Command Line Options", Editor = "ObjectTemplate", ExtendedEditor = "ExtendedObjectTemplate")]
        public CommandLineOptions CommandLine
        {
            get => commandLineOptions;
            set { commandLineOptions = value; }
        }
    }
}
