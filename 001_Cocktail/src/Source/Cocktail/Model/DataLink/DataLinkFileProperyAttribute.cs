/*
 * Data-link property attribute with an inner editor key, a Filter and an OpenMode flag. Unlike the
 * file-path attribute, it sets Filter in the constructor and carries no directory or last-used
 * key.
 */
using Velmetix.Core;
using System;

namespace Cocktail.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataLinkFilePropertyAttribute : DataLinkPropertyAttribute
    {
        public DataLinkFilePropertyAttribute(string displayName)
            : base(displayName)
        {
            Filter = DataLinkFilePropertyAttribute_002.del37;
            InnerEditor = DataLinkFilePropertyAttribute_002.del38;
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }
        private string _filter;

        public bool OpenMode
        {
            get { return _openmode; }
            set { _openmode = value; }
        }
        private bool _openmode = false;
    }
}
