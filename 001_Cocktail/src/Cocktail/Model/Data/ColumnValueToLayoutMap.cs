/*
 * Maps one column value to a layout. It keeps that layout's reference to the data source in step
 * with the current pair: when the source, the layout or the layout id changes, the old layout
 * drops the reference and the new one gains it, but only while both are set. LayoutId is the form
 * that is serialized, and setting it looks up the layout by unique id in the current project.
 */
using Velmetix.Core;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Cocktail.Model.Data
{
	[Serializable]
	public class ColumnValueToLayoutMap : ModelBase
	{
		[Property("")]
		public string ColumnValue { get; set; } = string.Empty;

		public ColumnValueToLayoutMap()
		{ }

		[XmlIgnore]
		public DataSource DataSource
		{
			get => m_dataSource;
			set
			{
				// Releases the old source before switching, so the layout does not keep a
				// reference to a source it no longer serves.
				if (m_layout != null && m_dataSource != null)
					m_layout.RemoveReference(DataSource);

				m_dataSource = value;

				if (m_dataSource != null && m_layout != null)
					m_layout.AddReference(DataSource);

				OnPropertyChanged("DataSource");
			}
		}

		[XmlIgnore]
		[Property("", AllowRecursion = false)]
		public Layout Layout
		{
			get => m_layout;
			set
			{
				if (m_layout != null && DataSource != null)
					m_layout.RemoveReference(DataSource);

				m_layout = value;

				if (m_layout != null)
				{
					if (DataSource != null)
						m_layout.AddReference(DataSource);

					// Records the id so that LayoutId, which is serialized, stays consistent with
					// Layout.
					m_layoutId = value.UniqueId;
				}
				else
					m_layoutId = string.Empty;

				OnPropertyChanged("Layout");
			}
		}

		public string LayoutId
		{
			get => m_layoutId;
			set
			{
				m_layoutId = value;

				if (string.IsNullOrEmpty(m_layoutId))
				{
					if (m_layout != null && DataSource != null)
						m_layout.RemoveReference(DataSource);

					m_layout = null;
				}
				else
				{
					if (m_layout != null && DataSource != null)
						m_layout.RemoveReference(DataSource);

					// If no project layout matches, m_layout becomes null while m_layoutId keeps
					// the unmatched id.
					m_layout = Globals.Instance.CurrentProject.Layouts.FirstOrDefault(bar => bar.UniqueId == m_layoutId);

					if (m_layout != null && DataSource != null)
						m_layout.AddReference(DataSource);
				}

				// Both names are raised because setting the id can change the resolved Layout.
				OnPropertyChanged("Layout");
				OnPropertyChanged("LayoutId");
			}
		}

		private Layout m_layout;
		private string m_layoutId;
		private DataSource m_dataSource;
	}
}
