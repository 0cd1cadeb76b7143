/*
 * Defines a set: a named, serializable list of elements plus a project path, a thumbnail zoom and
 * a default export profile. Each element points at an item in a data source and carries a
 * non-negative count. The export profile is held both as an object and as its identifier, and the
 * two properties keep these in step. Setting the object records its UniqueId; setting the
 * identifier looks the profile up in the current project's export profiles. XML serialization
 * ignores the object and keeps the identifier, so deserializing restores the profile through that
 * lookup, which needs a current project.
 */
using System;
using Velmetix.Core;
using Cocktail.Model.Export;
using System.Collections.ObjectModel;
using Cocktail.View;
using System.IO;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;
using Cocktail.Utility;

namespace Cocktail.Model
{
    [Serializable]
    public class SetElement : ModelBase
    {
        // Key of the Count property in the element's property collection
        public const string countProperties = nameof(Count);

        int m_count;

        public SetElement()
        { }

        public String DataSourceId { get; set; }

        public String ItemId { get; set; }

        [Velmetix.Core.PropertyAttribute("")]
        public int Count
        {
            get
            {
                return m_count;
            }
            set
            {
                // A negative value is dropped and the old count kept, yet the change notification
                // still fires.
                if (value >= 0)
                {
                    m_count = value;
                }
                OnPropertyChanged();
            }
        }
    }

    [Serializable]
    [IdentifierAttribute("Name", Type = "Set", Default = "Set *")]
    public class Set : ModelBase
    {
        [System.Xml.Serialization.XmlIgnore]
        [FilePathProperty("File Name", Filter = "Set Files|*.cts|All Files|*.*", ReadOnly = true)]
        public FilePath FileName { get; set; } = new FilePath();

        [PropertyAttribute("")]
        public string ProjectPath { get; set; } = string.Empty;

        /// <summary>
        /// [] creates an empty collection, so a new set starts with no items rather than null.
        /// </summary>
        [PropertyAttribute("")]
        public ObservableCollection<SetElement> Items { get; set; } = [];

        [FloatPropertyAttribute("Thumbnail Zoom", Editor = "PercentTemplate", Min = (double)1, Max = (double)3)]
        public double ThumbnailZoom { get; set; } = (double)1;

        public Set()
        { }

        [StringProperty("Name")]
        public string Name { get; set; }

        Export.ExportProfile m_defaultExportProfile;

        [System.Xml.Serialization.XmlIgnore]
        [Velmetix.Core.Property(
            "Default Export Profile",
            Editor = "ExportProfileSelectionTemplate",
            AllowRecursion = false)]
        public Export.ExportProfile DefaultExportProfile
        {
            get
            {
                return m_defaultExportProfile;
            }
            set
            {
                m_defaultExportProfile = value;
                // A null profile clears the identifier to an empty string rather than null.
                if (m_defaultExportProfile != null)
                {
                    m_defaultExportProfileId = value.UniqueId;
                }
                else
                {
                    m_defaultExportProfileId = string.Empty;
                }
                // Only DefaultExportProfile is announced here, even though the identifier also
                // changes.
                OnPropertyChanged("DefaultExportProfile");
            }
        }

        String m_defaultExportProfileId;

        public String DefaultExportProfileId
        {
            get
            {
                return m_defaultExportProfileId;
            }
            set
            {
                m_defaultExportProfileId = value;
                if (string.IsNullOrEmpty(m_defaultExportProfileId))
                {
                    m_defaultExportProfile = null;
                }
                else
                {
                    // An identifier with no matching profile leaves the object null while the
                    // identifier string is kept as given. This line reads
                    // Globals.Instance.CurrentProject, so it needs a project to be set.
                    m_defaultExportProfile = Globals.Instance.CurrentProject.ExportProfiles.FirstOrDefault(a => a.UniqueId == m_defaultExportProfileId);
                }

                OnPropertyChanged("DefaultExportProfile");
                OnPropertyChanged("DefaultExportProfileId");
            }
        }
    }
}
