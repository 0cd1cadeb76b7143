/*
 * Builds a new exporter for an ExporterType from the current project's settings. Every kind gets
 * the project's default language. The Psd and Pdf kinds also copy its color space, working profile
 * path, rendering intent and black point compensation. Returns null when no project is loaded or
 * the type matches no case.
 */
using Velmetix.Core;

namespace Cocktail.Model.Export
{
	public class ExporterFactory
	{
		public ExporterFactory()
		{
		}

		public static Exporter CreateExporter(ExporterType type)
		{
			var project = Globals.Instance.CurrentProject;
			if (project == null)
				return null; // e.g. a profile read from XML before the project is current: its exporter comes from the file
			var language = (string)project.DefaultLanguage;
			// Only the Cmyk color space turns on ExportCMYK; any other value leaves it off.
			var cmyk = project.DefaultColorSpace == ProjectColorSpace.Cmyk;
			switch (type)
			{
				case ExporterType.Images:
					return new ImagesExporter { Language = language };
				case ExporterType.ImageSheet:
					return new ImageSheetExporter { Language = language };
				case ExporterType.Psd:
					return new PsdExporter
					{
						Language = language,
						ExportCMYK = cmyk,
						ColorProfile = new FilePath { RelativePath = project.WorkingColorProfile.RelativePath },
						RenderingIntent = project.WorkingRenderingIntent,
						BlackPointCompensation = project.WorkingBlackPointCompensation,
					};
				case ExporterType.Pdf:
					return new PdfExporter
					{
						Language = language,
						ExportCMYK = cmyk,
						ColorProfile = new FilePath { RelativePath = project.WorkingColorProfile.RelativePath },
						RenderingIntent = project.WorkingRenderingIntent,
						BlackPointCompensation = project.WorkingBlackPointCompensation,
					};
			}

			return null;
		}
	}
}
