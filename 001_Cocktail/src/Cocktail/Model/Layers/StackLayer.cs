/*
 * Adds a visible-item count and a layout orientation to a group layer, both kept in DataLink
 * backing fields behind plain get/set properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    [Identifier("Name", Type = "Stack", Default = "Stack *")]
    public class StackLayer : GroupLayer
    {
        /// <summary>
        /// Starts at int.MaxValue, the largest count, while the editor floor is 0.
        /// </summary>
        private DataLink<int> _visibleItems = Int32.MaxValue;
        /// <summary>
        /// The full type name is required because inside this class the simple name Orientation
        /// means the property.
        /// </summary>
        private DataLink<Orientation> _orientation = new DataLink<Orientation>(System.Windows.Controls.Orientation.Horizontal);

        [DataLinkRangedIntProperty("Visible Items", Min = 0)]
        public DataLink<int> VisibleItems
        {
            get => _visibleItems;
            set => _visibleItems = value;
        }

        [DataLinkEnumProperty("Orientation", typeof(Orientation))]
        public DataLink<Orientation> Orientation
        {
            get => _orientation;
            set => _orientation = value;
        }
    }
}
