/*
 * Base exporter type whose XmlInclude list lets XML serialization handle the four listed
 * subclasses.
 */
using System;
using Velmetix.Core;
using System.Xml.Serialization;

namespace Cocktail.Model.Export
{
	[Serializable]
	[XmlInclude(typeof(ImagesExporter))]
	[XmlInclude(typeof(ImageSheetExporter))]
	[XmlInclude(typeof(PsdExporter))]
	[XmlInclude(typeof(PdfExporter))]
	public class Exporter : ModelBase
	{
		public Exporter()
		{

		}
	}
}
