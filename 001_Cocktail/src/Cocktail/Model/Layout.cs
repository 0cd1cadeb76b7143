using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;
using Velmetix.Core;
using Cocktail.Model.BrushModel;
using Cocktail.Model.Data;

namespace Cocktail.Model
{
    /// <summary>
    /// A card layout: its size, bleed and layers. Saved as one XML file of its own
    /// (FileName, relative to the project), which the project references.
    /// </summary>
    [Serializable]
    [Identifier("Name", Type = "Layout", Default = "Layout *")]
    public class Layout : ModelBase
    {
        /// <summary>
        /// Names of the editor-internal columns of a data source.
        /// </summary>
        public static class SpreadsheetProtocol
        {
            public const string SourceRowHeader = "@SourceRow";
        }

        private readonly List<DataSource> m_references = new List<DataSource>();

        [StringProperty("Name")]
        public string Name { get; set; }

        public string UniqueId { get; set; } = Guid.NewGuid().ToString("B");

        [XmlIgnore]
        public FilePath FileName { get; set; } = new FilePath();

        public DataVersion Version { get; set; } = new DataVersion();

        [UnitProperty("Width", AllowNegative = false)]
        public double Width { get; set; } = 750;

        [UnitProperty("Height", AllowNegative = false)]
        public double Height { get; set; } = 1050;

        [UnitProperty("Bleed Area", AllowNegative = false)]
        public double BleedArea { get; set; }

        [XmlIgnore]
        [FloatProperty("Zoom", Min = 0.1, Max = 4)]
        public double Zoom { get; set; } = 1.0;

        [XmlIgnore]
        public OrientationMode Orientation => Width > Height ? OrientationMode.Landscape : OrientationMode.Portrait;

        public ObservableCollection<Layer> Layers { get; set; } = new ObservableCollection<Layer>();

        /// <summary>
        /// The data sources that use this layout (once per use).
        /// </summary>
        [XmlIgnore]
        public IEnumerable<DataSource> DataSources => m_references.Distinct();

        public void AddReference(DataSource dataSource)
        {
            m_references.Add(dataSource);
        }

        public void RemoveReference(DataSource dataSource)
        {
            m_references.Remove(dataSource);
        }

        /// <summary>
        /// Called once the project holding this layout has been loaded.
        /// </summary>
        public void PostDeserialize()
        {
            Version?.CheckVersion(FileName?.FullPath);
        }

        /// <summary>
        /// Puts the solid colours this layout uses into the colour picker's recent colours.
        /// </summary>
        public void AddDefaultColorsToPalette()
        {
            var recentColors = Velmetix.Core.Settings.Instance.RecentColors;
            foreach (Color color in GetBrushes(Layers).Select(a => a.CurrentBrushModel).OfType<SolidColor>().Select(a => a.Color))
            {
                if (!recentColors.Any(a => a.RgbColor == color))
                    recentColors.Add(new HsvColor { RgbColor = color });
            }
        }

        private static IEnumerable<BrushHolder> GetBrushes(IEnumerable<Layer> layers)
        {
            foreach (Layer layer in layers)
            {
                foreach (var property in layer.GetType().GetProperties())
                {
                    if (property.GetValue(layer) is DataLink<BrushHolder> brush && brush.DesignValue != null)
                        yield return brush.DesignValue;
                }
                if (layer is Layers.GroupLayer group)
                {
                    foreach (BrushHolder brush in GetBrushes(group.Layers))
                        yield return brush;
                }
            }
        }
    }
}
