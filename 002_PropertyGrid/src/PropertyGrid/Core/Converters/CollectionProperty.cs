/*
 * A Property whose value is a list. Each element is exposed as its own PropertyCollection, built
 * on first access by index with this property's undo context and cached by position.
 */
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Velmetix.Core
{
    public class CollectionProperty : Property
    {
        public CollectionProperty(PropertyAttribute metadata, PropertyInfo propertyInfo, object owner, IUndoContext undoContext, PropertyCollection siblingProperties)
            : base(metadata, propertyInfo, owner, undoContext, siblingProperties)
        {
        }

        private Dictionary<int, PropertyCollection> _itemProperties = new Dictionary<int, PropertyCollection>();

        /// <summary>
        /// Hides the base indexer. Returns null for a non-IList value, an index out of range, or a
        /// null element. Null elements are not cached, so they are rechecked on each access.
        /// </summary>
        public new PropertyCollection this[int index]
        {
            get
            {
                if (Value is IList)
                {
                    var list = Value as IList;

                    if (index >= 0 && index < list.Count)
                    {
                        // The cache is keyed by index, not by element. After the list is reordered
                        // or changed, ClearItemCache must be called, or an index returns the
                        // collection built for the element that was there before.
                        if (!_itemProperties.ContainsKey(index))
                        {
                            var item = list[index];
                            if (item != null)
                            {
                                _itemProperties[index] = new PropertyCollection(item, UndoContext);
                            }
                        }
                        return _itemProperties.TryGetValue(index, out var items) ? items : null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Counts through ICollection and returns 0 when Value is null or not a collection.
        /// </summary>
        public int Count
        {
            get
            {
                if (Value is ICollection)
                {
                    return (Value as ICollection).Count;
                }
                return 0;
            }
        }

        public void ClearItemCache()
        {
            _itemProperties.Clear();
        }
    }
}
