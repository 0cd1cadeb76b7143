/*
 * Models a free-form shape as a list of sub-paths, each an ordered list of points with in and out
 * coordinate pairs, plus layer-wide brushes, stroke width, rotation and fill rule. AllPoints
 * flattens every sub-path into one sequence, and GetBounds walks that sequence to build a box
 * around the point positions.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Velmetix.Core;
using System.Collections.ObjectModel;
using Cocktail.Model.BrushModel;

namespace Cocktail.Model.Layers
{
    [Serializable]
    [Identifier("Name", Type = "Shape", Default = "Shape *")]
    public class ShapeLayer : Layer
    {
        [Property]
        public ObservableCollection<ShapeSubPath> SubPaths { get; set; } = new ObservableCollection<ShapeSubPath>();

        [DataLinkRangedFloatProperty("Rotation", Min = 0, Max = 360, Step = 5)]
        public DataLink<double> Rotation { get; set; } = 0.0;

        [DataLinkBrushProperty("Fill")]
        public DataLink<BrushHolder> Fill { get; set; } = new DataLink<BrushHolder>(Brushes.Transparent);

        [DataLinkBrushProperty("Stroke")]
        public DataLink<BrushHolder> Stroke { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        [DataLinkUnitProperty("Stroke Thickness")]
        public DataLink<double> StrokeThickness { get; set; } = 1.0;

        [DataLinkBrushProperty("Opacity Mask")]
        public DataLink<BrushHolder> OpacityMask { get; set; } = new DataLink<BrushHolder>(Brushes.Black);

        /// <summary>
        /// Appends an empty sub-path at the end of SubPaths and returns it, so the caller fills the
        /// object that already sits in the layer.
        /// </summary>
        public ShapeSubPath AddSubPath()
        {
            ShapeSubPath subPath = new ShapeSubPath();
            SubPaths.Add(subPath);
            return subPath;
        }

        /// <summary>
        /// The box around the shape's points (Rect.Empty when it has none).
        /// </summary>
        public System.Windows.Rect GetBounds()
        {
            // Rect.Empty is the start value because a union with it yields the first point itself.
            // For points (1,2) and (4,6) the result is X=1, Y=2, Width=3, Height=4. Only X and Y
            // count, so In/Out pairs and rotation leave the box unchanged.
            System.Windows.Rect bounds = System.Windows.Rect.Empty;
            foreach (ShapePoint point in AllPoints)
                bounds.Union(new System.Windows.Point(point.X, point.Y));
            return bounds;
        }

        /// <summary>
        /// With no initializer this starts at the first member of WPF's FillRule, EvenOdd.
        /// </summary>
        [EnumProperty("Fill Rule", typeof(FillRule))]
        public FillRule FillRule { get; set; }

        /// <summary>
        /// SelectMany runs lazily on each read, so the result reflects the sub-paths at enumeration
        /// time; XmlIgnore keeps it out of XML, where the points already sit inside SubPaths.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Collections.Generic.IEnumerable<ShapePoint> AllPoints
        {
            get
            {
                return SubPaths.SelectMany(a => a.Points);
            }
        }
    }

    /// <summary>
    /// Property-grid keys of a shape point's coordinates.
    /// </summary>
    public static class ShapePointProperties
    {
        /// <summary>
        /// nameof yields the strings "X" and "Y", so renaming ShapePoint.X or Y updates these keys
        /// too.
        /// </summary>
        public const string XProperty = nameof(ShapePoint.X);
        public const string YProperty = nameof(ShapePoint.Y);
    }

    [Serializable]
    public class ShapePoint : ModelBase
    {
        /// <summary>
        /// Min = double.MinValue lets the editor accept negative coordinates.
        /// </summary>
        [FloatProperty("X", Min = double.MinValue, Step = 1)]
        public double X { get; set; }

        [FloatProperty("Y", Min = double.MinValue, Step = 1)]
        public double Y { get; set; }

        [FloatProperty("In X", Min = double.MinValue, Step = 1)]
        public double InX { get; set; }

        [FloatProperty("In Y", Min = double.MinValue, Step = 1)]
        public double InY { get; set; }

        [FloatProperty("Out X", Min = double.MinValue, Step = 1)]
        public double OutX { get; set; }

        [FloatProperty("Out Y", Min = double.MinValue, Step = 1)]
        public double OutY { get; set; }

        [Property]
        public bool Smooth { get; set; }
    }

    [Serializable]
    public class ShapeSubPath : ModelBase
    {
        [Property]
        public ObservableCollection<ShapePoint> Points { get; set; } = new ObservableCollection<ShapePoint>();

        [Property]
        public bool IsClosed { get; set; }

        [FloatProperty("Rotation", Min = double.MinValue, Step = 5)]
        public double Rotation { get; set; }
    }
}
