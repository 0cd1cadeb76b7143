/*
 * A serializable, named export profile that stores its project path, its per-layout exporter
 * mappings and a default exporter. Setting DefaultExporterType rebuilds DefaultExporter through
 * ExporterFactory and raises a change notice, so the constructor creates an exporter right away.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using Velmetix.Core;

namespace Cocktail.Model.Export
{
	[Serializable]
	[Identifier("Name", Type = "ExportProfile", Default = "ExportProfile *")]
	public class ExportProfile : ModelBase
	{
		private ExporterType m_exporterType;

		/// <summary>
		/// This property is left out of XML serialization, so it is not restored when a saved
		/// profile is read back.
		/// </summary>
		[XmlIgnore]
		[FilePathProperty("File Name", Filter = "Export Profiles|*.cex|All Files|*.*", ReadOnly = true)]
		public FilePath FileName { get; set; } = new FilePath();

		[Property("")]
		public ObservableCollection<LayoutExporterMap> LayoutExporterMaps { get; set; } = new();

		public ExportProfile()
		{
			UniqueId = Guid.NewGuid().ToString("N");
			DefaultExporterType = ExporterType.Images;
		}

		[Property("")]
		public string UniqueId { get; set; }

		[StringProperty("Name")]
		public string Name { get; set; }

		[Property("")]
		public string ProjectPath { get; set; }

		[EnumProperty("Default Exporter", typeof(ExporterType))]
		public ExporterType DefaultExporterType
		{
			get { return m_exporterType; }
			set
			{
				m_exporterType = value;
				// Replaces any exporter settings already held, and gives null when no project is
				// current.
				DefaultExporter = ExporterFactory.CreateExporter(m_exporterType);
				OnPropertyChanged(nameof(DefaultExporter));
			}
		}

		[Property("")]
		public ModelBase DefaultExporter { get; set; }
	}
}
