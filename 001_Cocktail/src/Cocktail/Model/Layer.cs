using System;
using System.Windows;
using System.Xml.Serialization;
using Velmetix.Core;
using Cocktail.Model.Layers;

namespace Cocktail.Model
{
    /// <summary>
    /// Base of every layer of a layout. Layers are saved inside their layout's XML file
    /// as &lt;Layer xsi:type="..."&gt;, so every concrete layer is named here.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(RectangleLayer))]
    [XmlInclude(typeof(EllipseLayer))]
    [XmlInclude(typeof(PolygonLayer))]
    [XmlInclude(typeof(StarLayer))]
    [XmlInclude(typeof(LineLayer))]
    [XmlInclude(typeof(TextLayer))]
    [XmlInclude(typeof(TextGeometryLayer))]
    [XmlInclude(typeof(ImageLayer))]
    [XmlInclude(typeof(SvgLayer))]
    [XmlInclude(typeof(QrCodeLayer))]
    [XmlInclude(typeof(ShapeLayer))]
    [XmlInclude(typeof(GroupLayer))]
    [XmlInclude(typeof(StackLayer))]
    [XmlInclude(typeof(GridLayer))]
    [XmlInclude(typeof(WarpLayer))]
    public class Layer : ModelBase
    {
        [StringProperty("Name")]
        public string Name { get; set { field = value; OnPropertyChanged(); } }

        public string UniqueId { get; set; } = Guid.NewGuid().ToString("B");

        [DataLinkProperty("Enabled", InnerEditor = "BooleanTemplate")]
        public DataLink<bool> IsEnabled { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public bool IsUnlocked { get; set; } = true;

        /// <summary>
        /// The element that shows this layer on the canvas (set by the view once it is loaded).
        /// </summary>
        [XmlIgnore]
        public FrameworkElement Visual { get; set { field = value; OnPropertyChanged(); } }
    }
}
