/*
 * Data-link property attribute that sets an inner editor key and carries four file-path settings:
 * a filter, an open-mode flag, a default directory and a last-used key.
 */
using Velmetix.Core;
using System;


namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkFilePathPropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkFilePathPropertyAttribute(string displayName)
            : base(displayName)
        {
            InnerEditor = DataLinkFilePathPropertyAttribute_002.del36;
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }
        /// <summary>
        /// Filter starts from a constant key, while DefaultDirectory and LastUsedKey start as null.
        /// </summary>
        private string _filter = DataLinkFilePathPropertyAttribute_002.del37;

        public bool OpenMode
        {
            get { return _openmode; }
            set { _openmode = value; }
        }
        /// <summary>
        /// OpenMode is false unless a named argument sets it where the attribute is applied.
        /// </summary>
        private bool _openmode = false;

        public string DefaultDirectory
        {
            get { return _defaultDirectory; }
            set { _defaultDirectory = value; }
        }
        private string _defaultDirectory = null;

        public string LastUsedKey
        {
            get { return _LastUsedKey; }
            set { _LastUsedKey = value; }
        }
        private string _LastUsedKey = null;
    }
}
