/*
 * An attribute that selects the "CollectionEditor" editor and stores the item types passed as
 * params. When none are passed, ItemTypes is an empty array.
 */
using System;

namespace Velmetix.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CollectionPropertyAttribute : PropertyAttribute
    {
        private Type[] _itemTypes;

        public CollectionPropertyAttribute(string displayName, params Type[] itemTypes) : base(displayName)
        {
            Editor = "CollectionEditor";
            ItemTypes = itemTypes;
        }

        public Type[] ItemTypes
        {
            get { return _itemTypes; }
            set { _itemTypes = value; }
        }
    }
}
