/*
 * Two dependency-object records hold the coordinates of an editable point and its bezier handles,
 * so each value can be bound in XAML and raise change notifications. TransformedShapePoint carries
 * one handle pair and a single smoothness flag. TransformedWarpPoint carries a horizontal pair
 * (In/Out) and a vertical pair (Up/Down), a visibility value for each of the four handles and a
 * smoothness flag per axis. Neither class computes anything: every value is stored as set, with
 * defaults of 0, false or Collapsed.
 */
using System.Windows;


namespace Cocktail.View
{

    /// <summary>
    /// Holds a point, its in and out handle positions and a Smooth flag as dependency properties; a
    /// new instance sits at the origin with both handles there too and Smooth false.
    /// </summary>
    public class TransformedShapePoint : DependencyObject
    {
        // point dimension properties
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TransformedShapePoint), new PropertyMetadata(0.0));
        /// <summary>
        /// The wrapper only forwards to GetValue and SetValue; WPF bindings and animations call
        /// those directly, so any logic added here would be skipped by XAML.
        /// </summary>
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TransformedShapePoint), new PropertyMetadata(0.0));
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }

        // bezier handle properties
        public static readonly DependencyProperty InXProperty = DependencyProperty.Register("InX", typeof(double), typeof(TransformedShapePoint), new PropertyMetadata(0.0));
        /// <summary>
        /// The class does not relate the handle values to X and Y; whether they are absolute
        /// positions or offsets is decided by whoever sets them.
        /// </summary>
        public double InX { get { return (double)GetValue(InXProperty); } set { SetValue(InXProperty, value); } }

        public static readonly DependencyProperty InYProperty = DependencyProperty.Register("InY", typeof(double), typeof(TransformedShapePoint), new PropertyMetadata(0.0));
        public double InY { get { return (double)GetValue(InYProperty); } set { SetValue(InYProperty, value); } }

        public static readonly DependencyProperty OutXProperty = DependencyProperty.Register("OutX", typeof(double), typeof(TransformedShapePoint), new PropertyMetadata(0.0));
        public double OutX { get { return (double)GetValue(OutXProperty); } set { SetValue(OutXProperty, value); } }

        public static readonly DependencyProperty OutYProperty = DependencyProperty.Register("OutY", typeof(double), typeof(TransformedShapePoint), new PropertyMetadata(0.0));
        public double OutY { get { return (double)GetValue(OutYProperty); } set { SetValue(OutYProperty, value); } }

        public static readonly DependencyProperty SmoothProperty = DependencyProperty.Register("Smooth", typeof(bool), typeof(TransformedShapePoint), new PropertyMetadata(false));
        /// <summary>
        /// Only stored here; nothing in this class moves one handle when the other changes.
        /// </summary>
        public bool Smooth { get { return (bool)GetValue(SmoothProperty); } set { SetValue(SmoothProperty, value); } }

    }

    /// <summary>
    /// Like TransformedShapePoint but with a second, vertical handle pair, per-handle visibility
    /// and separate smoothness per axis, so a point of a warp grid can be shaped along both
    /// directions.
    /// </summary>
    public class TransformedWarpPoint : DependencyObject
    {
        // point dimension properties
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        /// <summary>
        /// The name X is also registered by TransformedShapePoint; registration is unique per owner
        /// type, so both registrations coexist.
        /// </summary>
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }

        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }

        // bezier horizontal handle properties
        public static readonly DependencyProperty InXProperty = DependencyProperty.Register("InX", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        /// <summary>
        /// InX/InY and OutX/OutY form the horizontal handle pair described by the comment above.
        /// </summary>
        public double InX { get { return (double)GetValue(InXProperty); } set { SetValue(InXProperty, value); } }

        public static readonly DependencyProperty InYProperty = DependencyProperty.Register("InY", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double InY { get { return (double)GetValue(InYProperty); } set { SetValue(InYProperty, value); } }

        public static readonly DependencyProperty OutXProperty = DependencyProperty.Register("OutX", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double OutX { get { return (double)GetValue(OutXProperty); } set { SetValue(OutXProperty, value); } }

        public static readonly DependencyProperty OutYProperty = DependencyProperty.Register("OutY", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double OutY { get { return (double)GetValue(OutYProperty); } set { SetValue(OutYProperty, value); } }

        // bezier vertical handle properties
        public static readonly DependencyProperty UpXProperty = DependencyProperty.Register("UpX", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        /// <summary>
        /// UpX/UpY and DownX/DownY form the vertical pair, stored independently of the horizontal
        /// one.
        /// </summary>
        public double UpX { get { return (double)GetValue(UpXProperty); } set { SetValue(UpXProperty, value); } }

        public static readonly DependencyProperty UpYProperty = DependencyProperty.Register("UpY", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double UpY { get { return (double)GetValue(UpYProperty); } set { SetValue(UpYProperty, value); } }

        public static readonly DependencyProperty DownXProperty = DependencyProperty.Register("DownX", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double DownX { get { return (double)GetValue(DownXProperty); } set { SetValue(DownXProperty, value); } }

        public static readonly DependencyProperty DownYProperty = DependencyProperty.Register("DownY", typeof(double), typeof(TransformedWarpPoint), new PropertyMetadata(0.0));
        public double DownY { get { return (double)GetValue(DownYProperty); } set { SetValue(DownYProperty, value); } }


        // handle visibility properties
        public static readonly DependencyProperty InVisibilityProperty = DependencyProperty.Register("InVisibility", typeof(Visibility), typeof(TransformedWarpPoint), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Defaults to Collapsed, so every handle stays hidden until a caller sets it to Visible.
        /// </summary>
        public Visibility InVisibility { get { return (Visibility)GetValue(InVisibilityProperty); } set { SetValue(InVisibilityProperty, value); } }

        public static readonly DependencyProperty OutVisibilityProperty = DependencyProperty.Register("OutVisibility", typeof(Visibility), typeof(TransformedWarpPoint), new PropertyMetadata(Visibility.Collapsed));
        public Visibility OutVisibility { get { return (Visibility)GetValue(OutVisibilityProperty); } set { SetValue(OutVisibilityProperty, value); } }

        public static readonly DependencyProperty UpVisibilityProperty = DependencyProperty.Register("UpVisibility", typeof(Visibility), typeof(TransformedWarpPoint), new PropertyMetadata(Visibility.Collapsed));
        /// <summary>
        /// Each of the four handles has its own visibility, so a point can show only the handles
        /// that apply to it.
        /// </summary>
        public Visibility UpVisibility { get { return (Visibility)GetValue(UpVisibilityProperty); } set { SetValue(UpVisibilityProperty, value); } }

        public static readonly DependencyProperty DownVisibilityProperty = DependencyProperty.Register("DownVisibility", typeof(Visibility), typeof(TransformedWarpPoint), new PropertyMetadata(Visibility.Collapsed));
        public Visibility DownVisibility { get { return (Visibility)GetValue(DownVisibilityProperty); } set { SetValue(DownVisibilityProperty, value); } }

        // bezier handle smoothness
        public static readonly DependencyProperty SmoothHProperty = DependencyProperty.Register("SmoothH", typeof(bool), typeof(TransformedWarpPoint), new PropertyMetadata(false));
        /// <summary>
        /// SmoothH applies to the horizontal In/Out pair and SmoothV to the vertical Up/Down pair;
        /// both default to false and are only stored.
        /// </summary>
        public bool SmoothH { get { return (bool)GetValue(SmoothHProperty); } set { SetValue(SmoothHProperty, value); } }

        public static readonly DependencyProperty SmoothVProperty = DependencyProperty.Register("SmoothV", typeof(bool), typeof(TransformedWarpPoint), new PropertyMetadata(false));
        public bool SmoothV { get { return (bool)GetValue(SmoothVProperty); } set { SetValue(SmoothVProperty, value); } }

    }
}
