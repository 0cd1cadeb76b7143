/*
 * Records the edition and editor version a document was written with. It compares a stored version
 * with the running editor's version to build hints and warnings.
 */
using Cocktail.Model;
using Velmetix.Core;
using System;

namespace Cocktail.Model
{
    [Serializable]
    public class DataVersion : ModelBase
    {
        /// <summary>
        /// New instances, including those XmlSerializer creates before it reads, start at the
        /// Standard edition and the current editor version.
        /// </summary>
        public DataVersion()
        {
            Edition = Edition.Standard;
            Number = Globals.Instance.EditorVersion;
        }

        [Velmetix.Core.PropertyAttribute(DataVersion_002.del22)]
        public Edition Edition { get; set; }

        [Velmetix.Core.PropertyAttribute(DataVersion_002.del23)]
        [System.Xml.Serialization.XmlIgnore]
        public Version Number { get; set; }

        // System.Version has no settable parts, so XmlSerializer keeps the number as text.
        [System.Xml.Serialization.XmlElement("Number")]
        public string NumberText
        {
            get => Number?.ToString();
            set => Number = XmlValue.ReadVersion(value, Number, "Version");
        }

        /// <summary>
        /// Builds a fresh instance on each access, so changes made to one result never reach the
        /// next.
        /// </summary>
        public static DataVersion Current
        {
            get { return new DataVersion(); }
        }

        /// <summary>
        /// Picks one of three texts: no version known, a version newer than the editor, or any
        /// other version. The last two include the document version in the text.
        /// </summary>
        public static string UnknownElementHint(DataVersion version)
        {
            Version docVersion = version?.Number;
            if (docVersion is null)
                return DataVersion_002.del24;

            if (docVersion>Globals.Instance.EditorVersion)
                return DataVersion_002.del25 +  docVersion + DataVersion_002.del26;

            return DataVersion_002.del27 + docVersion + DataVersion_002.del28;
        }

        public void CheckVersion(string filename)
        {
            if (Number > Globals.Instance.EditorVersion)
            {
                Globals.Instance.Log.Warning(filename + DataVersion_002.del29 + Number?.ToString()
                   + DataVersion_002.del30 + Globals.Instance.EditorVersion?.ToString() + DataVersion_002.del31);
            }
        }
    }
}
