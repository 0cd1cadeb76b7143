using Cocktail.Model;
using Cocktail.ViewModel;
using Velmetix;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace Cocktail.ViewModel.LayoutEditor
{
    #region Base Class

    /// <summary>
    ///     A warp preset is a smooth displacement field: a nonlinear position mapping
    ///     applied to a regular grid.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ArcPreset))]
    [XmlInclude(typeof(ArchPreset))]
    [XmlInclude(typeof(BulgePreset))]
    [XmlInclude(typeof(WavePreset))]
    [XmlInclude(typeof(PerspectivePreset))]
    [XmlInclude(typeof(ShearPreset))]
    [XmlInclude(typeof(TwistPreset))]
    [XmlInclude(typeof(InflatePreset))]
    [XmlInclude(typeof(FlagPreset))]

    public abstract class WarpPreset: Base
    {
        /// <summary>
        /// Display name of the preset.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Maps a unit-square point to its warped position within a width x height area.
        /// Must be continuous and defined on all of [0, 1].
        /// </summary>
        public abstract Point Position(double u, double v, double width, double height);

        /// <summary>
        /// Every property's change is forwarded as ParametersChanged, so listeners never need to
        /// know which property a preset has.
        /// </summary>
        protected WarpPreset()
        {
            // Create a property collection
            Properties = new PropertyCollection(this);

            // And when one of the properties changes, notify listeners
            foreach (KeyValuePair<string, Property> entry in Properties)
                entry.Value.ValueChanged += (o, e) => ParametersChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Properties used to tailor a specific preset
        /// </summary>
        [XmlIgnore]
        public PropertyCollection Properties { get; }

        /// <summary>
        /// Raised when anything that changes the displacement field changes
        /// </summary>
        public event EventHandler ParametersChanged;

        /// <summary>
        /// The display name is also the text shown wherever the preset is listed as a plain object.
        /// </summary>
        public override string ToString() => Name;
    }


    /// <summary>
    ///     Builds, measures and samples warp meshes.
    /// </summary>
    public static class WarpPresetMesh
    {
        /// <summary>
        /// Sample a preset over a width x height area as a cols x rows mesh.
        /// </summary>
        public static WarpMeshPoint[] Generate(WarpPreset preset, int cols, int rows,
            double width, double height)
        {
            // Null, not an empty array, signals a mesh that cannot be sampled; each axis needs at
            // least two points to span [0, 1].
            if (preset == null || cols < 2 || rows < 2 || width <= 0 || height <= 0)
                return null;

            // Parameter distance between neighbouring control points, e.g. cols = 5 gives 0.25.
            double stepU = 1.0 / (cols - 1);
            double stepV = 1.0 / (rows - 1);

            // Samples always cover the whole width x height area; s and t stay in unit-square
            // space.
            Point At(double s, double t) => preset.Position(s, t, width, height);

            WarpMeshPoint[] mesh = new WarpMeshPoint[rows * cols];
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < cols; i++)
                {
                    // For cols = 5 the columns fall at s = 0, 0.25, 0.5, 0.75 and 1, so both
                    // borders are hit exactly.
                    double s = (double)i / (cols - 1);
                    double t = (double)j / (rows - 1);

                    // Central-difference derivatives, scaled by a third of the
                    // control-point span, give the Bezier handles.
                    Vector derivS = (At(s + 1e-3, t) - At(s - 1e-3, t)) / 2e-3;
                    // At s or t of 0 or 1 these samples fall 0.001 beyond the unit square.
                    Vector derivT = (At(s, t + 1e-3) - At(s, t - 1e-3)) / 2e-3;
                    // A cubic Bezier's end derivative is three times its handle, so handle =
                    // derivative x span / 3.
                    Vector tangentX = derivS * (stepU / 3.0);
                    Vector tangentY = derivT * (stepV / 3.0);

                    Point pos = At(s, t);
                    // Border points get zero handles on the side with no neighbouring segment.
                    bool left = i > 0, right = i < cols - 1, up = j > 0, down = j < rows - 1;
                    // Row-major layout: index = row x cols + column.
                    mesh[j * cols + i] = new WarpMeshPoint
                    {
                        X = pos.X,
                        Y = pos.Y,
                        OutX = right ? tangentX.X : 0, OutY = right ? tangentX.Y : 0,
                        InX = left ? -tangentX.X : 0, InY = left ? -tangentX.Y : 0,
                        DownX = down ? tangentY.X : 0, DownY = down ? tangentY.Y : 0,
                        UpX = up ? -tangentY.X : 0, UpY = up ? -tangentY.Y : 0
                    };
                }
            }

            return mesh;
        }

        /// <summary>
        /// The regular grid as cols x rows mesh points, interior points smooth with colinear
        /// handles, so applying it leaves the image untouched.
        /// </summary>
        public static WarpMeshPoint[] Identity(int cols, int rows,
            out bool[] smoothHorizontal, out bool[] smoothVertical)
        {
            WarpMeshPoint[] mesh = new WarpMeshPoint[cols * rows];
            smoothHorizontal = new bool[cols * rows];
            smoothVertical = new bool[cols * rows];
            // Too small for a grid; the arrays come back unfilled and nothing is marked smooth.
            if (cols < 2 || rows < 2) return mesh;

            // Handles are a third of the spacing, e.g. cols = 4 gives 1/9, which keeps each Bezier
            // segment linear in its parameter.
            double stepU = 1.0 / (cols - 1) / 3.0;
            double stepV = 1.0 / (rows - 1) / 3.0;

            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < cols; i++)
                {
                    int k = j * cols + i;
                    bool left = i > 0, right = i < cols - 1, up = j > 0, down = j < rows - 1;
                    mesh[k] = new WarpMeshPoint
                    {
                        X = (double)i / (cols - 1),
                        Y = (double)j / (rows - 1),
                        InX = left ? -stepU : 0, OutX = right ? stepU : 0,
                        UpY = up ? -stepV : 0, DownY = down ? stepV : 0
                    };
                    // Only interior points have handles on both sides to keep colinear.
                    smoothHorizontal[k] = left && right;
                    smoothVertical[k] = up && down;
                }
            }

            return mesh;
        }

        /// <summary>
        /// Convert an absolute-pixel mesh to a source-relative one (all values divided by
        /// the source size, where 1.0 means "one source dimension").
        /// </summary>
        public static WarpMeshPoint[] Normalize(WarpMeshPoint[] mesh, double width, double height)
        {
            // On a zero size the input array itself is returned, not a copy.
            if (mesh == null || width == 0 || height == 0) return mesh;

            WarpMeshPoint[] result = new WarpMeshPoint[mesh.Length];
            for (int i = 0; i < mesh.Length; i++)
            {
                WarpMeshPoint p = mesh[i];
                result[i] = new WarpMeshPoint
                {
                    X = p.X / width, Y = p.Y / height,
                    InX = p.InX / width, InY = p.InY / height,
                    OutX = p.OutX / width, OutY = p.OutY / height,
                    UpX = p.UpX / width, UpY = p.UpY / height,
                    DownX = p.DownX / width, DownY = p.DownY / height
                };
            }

            return result;
        }

        /// <summary>
        /// The bounding rectangle of a mesh, handles included.
        /// </summary>
        public static Rect Bounds(IList<WarpMeshPoint> mesh, int rows, int cols)
        {
            // Note the (rows, cols) parameter order, the reverse of Generate and Identity.
            if (mesh == null || mesh.Count == 0 || cols < 1 || rows < 1) return Rect.Empty;

            double left = double.MaxValue, top = double.MaxValue;
            double right = double.MinValue, bottom = double.MinValue;

            void Grow(double x, double y)
            {
                if (x < left) left = x;
                if (x > right) right = x;
                if (y < top) top = y;
                if (y > bottom) bottom = y;
            }

            for (int idx = 0; idx < mesh.Count; idx++)
            {
                // Here i is the row and j the column, the reverse of Generate's naming.
                int i = idx / cols, j = idx % cols;
                WarpMeshPoint p = mesh[idx];
                Grow(p.X, p.Y);
                // A Bezier segment stays inside the hull of its control points, so growing by
                // every handle in use encloses all the curves.
                if (j > 0) Grow(p.X + p.InX, p.Y + p.InY);
                if (j < cols - 1) Grow(p.X + p.OutX, p.Y + p.OutY);
                if (i > 0) Grow(p.X + p.UpX, p.Y + p.UpY);
                if (i < rows - 1) Grow(p.X + p.DownX, p.Y + p.DownY);
            }

            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        /// <summary>
        /// Interpolate a point (normalized layer space) through a mesh of control points
        /// with cubic Bezier segments along rows and columns, blending the four edges with
        /// bilinear Coons weights.
        /// </summary>
        public static Point SampleCoons(IList<WarpMeshPoint> cps, int rows, int cols, double s, double t)
        {
            // Degenerate (not enough points): the identity map
            if (cps == null || rows < 2 || cols < 2 || cps.Count < rows * cols)
                return new Point(s, t);

            double x = s * (cols - 1);
            // The last block is reused at s = 1, e.g. cols = 5, s = 1 gives block 3 with u = 1. s
            // = 0.6 gives block 2 with u = 0.4. Values below 0 clamp to block 0 with a negative u.
            int blockU = Math.Min((int)Math.Floor(x), cols - 2);
            if (blockU < 0) blockU = 0;
            double u = x - blockU;

            double y = t * (rows - 1);
            // Same clamping as the columns, so t = 1 lands in the last row block with v = 1.
            int blockV = Math.Min((int)Math.Floor(y), rows - 2);
            if (blockV < 0) blockV = 0;
            double v = y - blockV;

            WarpMeshPoint cp00 = cps[blockV * cols + blockU];
            WarpMeshPoint cp10 = cps[blockV * cols + blockU + 1];
            WarpMeshPoint cp01 = cps[(blockV + 1) * cols + blockU];
            WarpMeshPoint cp11 = cps[(blockV + 1) * cols + blockU + 1];

            Point P00 = new Point(cp00.X, cp00.Y), P10 = new Point(cp10.X, cp10.Y);
            Point P01 = new Point(cp01.X, cp01.Y), P11 = new Point(cp11.X, cp11.Y);

            // The top and bottom edges are horizontal Bezier segments in u, interpolated along v ...
            Point top = SculptMath.CubicBezier(P00, new Point(cp00.X + cp00.OutX, cp00.Y + cp00.OutY),
                new Point(cp10.X + cp10.InX, cp10.Y + cp10.InY), P10, u);
            Point bottom = SculptMath.CubicBezier(P01, new Point(cp01.X + cp01.OutX, cp01.Y + cp01.OutY),
                new Point(cp11.X + cp11.InX, cp11.Y + cp11.InY), P11, u);

            // ... and the left and right edges are vertical Bezier segments in v, interpolated along u
            Point left = SculptMath.CubicBezier(P00, new Point(cp00.X + cp00.DownX, cp00.Y + cp00.DownY),
                new Point(cp01.X + cp01.UpX, cp01.Y + cp01.UpY), P01, v);
            Point right = SculptMath.CubicBezier(P10, new Point(cp10.X + cp10.DownX, cp10.Y + cp10.DownY),
                new Point(cp11.X + cp11.UpX, cp11.Y + cp11.UpY), P11, v);

            // Coons surface: blend the edges and subtract the corner bilinear interpolation
            double xOut = (1 - v) * top.X + v * bottom.X + (1 - u) * left.X + u * right.X
                          - ((1 - u) * (1 - v) * P00.X + u * (1 - v) * P10.X + (1 - u) * v * P01.X + u * v * P11.X);
            // The bilinear term is subtracted because both edge pairs already include the corners;
            // the result reproduces all four edges exactly.
            double yOut = (1 - v) * top.Y + v * bottom.Y + (1 - u) * left.Y + u * right.Y
                          - ((1 - u) * (1 - v) * P00.Y + u * (1 - v) * P10.Y + (1 - u) * v * P01.Y + u * v * P11.Y);

            return new Point(xOut, yOut);
        }

        /// <summary>
        /// Overwrite points in tool order with the field values, forcing colinear handles.
        /// </summary>
        public static void WriteTo(WarpMeshPoint[] mesh, IEnumerable<PointViewModel> points)
        {
            if (mesh == null || points == null) return;

            int index = -1;
            foreach (PointViewModel point in points)
            {
                // Stops when the mesh runs out; surplus mesh entries are ignored when there are
                // fewer points.
                if (++index >= mesh.Length) return;
                WarpMeshPoint p = mesh[index];
                PropertyCollection properties = point.Properties;
                // Values go through the property collection, not the view-model setters.
                properties[nameof(PointViewModel.X)].Value = p.X;
                properties[nameof(PointViewModel.Y)].Value = p.Y;
                properties[nameof(PointViewModel.OutX)].Value = p.OutX;
                properties[nameof(PointViewModel.OutY)].Value = p.OutY;
                properties[nameof(PointViewModel.InX)].Value = p.InX;
                properties[nameof(PointViewModel.InY)].Value = p.InY;
                // Every point, border included, is marked smooth in both directions below.
                properties[nameof(Cocktail.Model.Layers.WarpPoint.DownX)].Value = p.DownX;
                properties[nameof(Cocktail.Model.Layers.WarpPoint.DownY)].Value = p.DownY;
                properties[nameof(Cocktail.Model.Layers.WarpPoint.UpX)].Value = p.UpX;
                properties[nameof(Cocktail.Model.Layers.WarpPoint.UpY)].Value = p.UpY;

                // Keep the handles colinear in both directions
                properties[nameof(Cocktail.Model.Layers.WarpPoint.SmoothHorizontal)].Value = true;
                properties[nameof(Cocktail.Model.Layers.WarpPoint.SmoothVertical)].Value = true;
            }
        }
    }

    #endregion

    public class WavePreset : WarpPreset
    {
        [RangedFloatProperty(nameof(Amplitude), Min = -100, Max = 100, Step = 5)]
        public double Amplitude { get; set; } = 0;
        [RangedFloatProperty(nameof(Frequency), Min = 0.5, Max = 6, Step = 0.5)]
        public double Frequency { get; set; } = 2;

        public override string Name => "Wave";

        public override Point Position(double u, double v, double width, double height)
        {
            // Amplitude is a percentage of a quarter of the area's height
            double amp = Amplitude / 100.0;
            // Amplitude 50 on a 400-high area gives a peak of 0.5 x 100 = 50. For any multiple of
            // 0.5 in Frequency, the sine is zero at u = 0 and 1, so the left and right edges stay
            // straight.
            return new Point(u * width, v * height + amp * (height / 4) * Math.Sin(2 * Math.PI * Frequency * u));
        }
    }
}
