using System;
using Cocktail.Model.Data;

namespace Cocktail.Model.Export
{
	/// <summary>
	/// The inputs a file name template resolves against. Timestamp defaults at construction.
	/// </summary>
	public sealed class FileNameContext
	{
		public string Container;
		public string Project;
		public string Language;
		public bool IsBack;
		public DataSource DataSource;
		public string ItemId;
		public int? CopyNumber;
		public int? PageNumber;
		public string FileName;
		public string FilePath;
		public string ExportFolder;
		public string ProjectFolder;
		/// <summary>
		/// The timestamp is set once per instance, so every name built from one context shares the
		/// same time.
		/// </summary>
		public DateTime Timestamp = DateTime.Now;
	}
}
