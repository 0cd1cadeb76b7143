using System;
using System.Windows;
using System.Windows.Controls;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    [Identifier("Name", Type = "Stack", Default = "Stack *")]
    public class StackLayer : GroupLayer
    {
        private DataLink<HorizontalAlignment> _hca = new DataLink<HorizontalAlignment>(HorizontalAlignment.Left);
        private DataLink<VerticalAlignment> _vca = new DataLink<VerticalAlignment>(VerticalAlignment.Top);
        private DataLink<int> _visibleItems = Int32.MaxValue;
        private DataLink<Orientation> _orientation = new DataLink<Orientation>(System.Windows.Controls.Orientation.Horizontal);

        [DataLinkEnumProperty("Horizontal Content Alignment", typeof(HorizontalAlignment))]
        public DataLink<HorizontalAlignment> HorizontalContentAlignment
        {
            get => _hca;
            set => _hca = value;
        }

        [DataLinkEnumProperty("Vertical Content Alignment", typeof(VerticalAlignment))]
        public DataLink<VerticalAlignment> VerticalContentAlignment
        {
            get => _vca;
            set => _vca = value;
        }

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
