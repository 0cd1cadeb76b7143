/*
 * Projects a source rectangle into selection-view coordinates. Changes to the Src*, Act*, RectLeft
 * and RectTop dependency properties set a force flag. ApplyTransform maps the element's local box
 * through the given transform and writes the projected corner, edge lengths and rotation into the
 * Rect* properties. ScheduleVisualUpdate runs the update right away instead of deferring it. When
 * SrcWidth or SrcHeight is NaN, the laid-out ActWidth or ActHeight is used in its place.
 */
using System.Windows;
using System.Windows.Media;

namespace Cocktail.View;

public partial class RectangleManipulator : ManipulatorViewBase
{
    public RectangleManipulator()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Source geometry inputs; each shares OnDependencyPropertyChanged, so any change makes the
    /// next visual update a forced one.
    /// </summary>
    public static readonly DependencyProperty SrcLeftProperty =
        DependencyProperty.Register(nameof(SrcLeft), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    public static readonly DependencyProperty SrcTopProperty =
        DependencyProperty.Register(nameof(SrcTop), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    public static readonly DependencyProperty SrcWidthProperty =
        DependencyProperty.Register(nameof(SrcWidth), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    public static readonly DependencyProperty SrcHeightProperty =
        DependencyProperty.Register(nameof(SrcHeight), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    /// <summary>
    /// ActHeight and ActWidth are read only when SrcHeight or SrcWidth is NaN, as the fallback size
    /// in ApplyTransform.
    /// </summary>
    public static readonly DependencyProperty ActHeightProperty =
        DependencyProperty.Register(nameof(ActHeight), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    public static readonly DependencyProperty ActWidthProperty =
        DependencyProperty.Register(nameof(ActWidth), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    public static readonly DependencyProperty SrcRotationProperty =
        DependencyProperty.Register(nameof(SrcRotation), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    // destination values as projected in Selection Window      

    public static readonly DependencyProperty RectLeftProperty =
        DependencyProperty.Register(nameof(RectLeft), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    /// <summary>
    /// RectLeft and RectTop share the force callback, like the inputs above; RectWidth, RectHeight
    /// and RectRotation below have no callback and are only written by ApplyTransform.
    /// </summary>
    public static readonly DependencyProperty RectTopProperty =
        DependencyProperty.Register(nameof(RectTop), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0, OnDependencyPropertyChanged));

    public static readonly DependencyProperty RectWidthProperty =
        DependencyProperty.Register(nameof(RectWidth), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0));

    public static readonly DependencyProperty RectHeightProperty =
        DependencyProperty.Register(nameof(RectHeight), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0));

    public static readonly DependencyProperty RectRotationProperty =
        DependencyProperty.Register(nameof(RectRotation), typeof(double), typeof(RectangleManipulator),
                                    new PropertyMetadata(0.0));

    public double SrcLeft
    {
        get => (double)GetValue(SrcLeftProperty);
        set => SetValue(SrcLeftProperty, value);
    }

    public double SrcTop
    {
        get => (double)GetValue(SrcTopProperty);
        set => SetValue(SrcTopProperty, value);
    }

    public double SrcWidth
    {
        get => (double)GetValue(SrcWidthProperty);
        set => SetValue(SrcWidthProperty, value);
    }

    public double SrcHeight
    {
        get => (double)GetValue(SrcHeightProperty);
        set => SetValue(SrcHeightProperty, value);
    }

    public double ActHeight
    {
        get => (double)GetValue(ActHeightProperty);
        set => SetValue(ActHeightProperty, value);
    }

    public double ActWidth
    {
        get => (double)GetValue(ActWidthProperty);
        set => SetValue(ActWidthProperty, value);
    }

    public double SrcRotation
    {
        get => (double)GetValue(SrcRotationProperty);
        set => SetValue(SrcRotationProperty, value);
    }

    public double RectLeft
    {
        get => (double)GetValue(RectLeftProperty);
        set => SetValue(RectLeftProperty, value);
    }

    public double RectTop
    {
        get => (double)GetValue(RectTopProperty);
        set => SetValue(RectTopProperty, value);
    }

    public double RectWidth
    {
        get => (double)GetValue(RectWidthProperty);
        set => SetValue(RectWidthProperty, value);
    }

    public double RectHeight
    {
        get => (double)GetValue(RectHeightProperty);
        set => SetValue(RectHeightProperty, value);
    }

    public double RectRotation
    {
        get => (double)GetValue(RectRotationProperty);
        set => SetValue(RectRotationProperty, value);
    }

    /// <summary>
    /// Only sets the force flag; no recomputation happens here, it waits for the next visual
    /// update.
    /// </summary>
    private static void OnDependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RectangleManipulator driver)
        {
            driver.m_forceUpdate = true;
        }
    }

    /// <summary>
    /// Updates synchronously on every schedule request, so nothing is queued or coalesced here.
    /// </summary>
    protected override void ScheduleVisualUpdate()
    {
        UpdateVisualTransform();
    }

    /// <summary>
    /// Only logs; the Rect* outputs keep their last projected values.
    /// </summary>
    protected override void OnVisualDataContextDisconnected()
    {
        Globals.Instance.Log.Info("offline");
    }

    // project values onto selection view

    protected override void ApplyTransform(MatrixTransform transform)
    {
        // Double.Equals, unlike ==, treats NaN as equal to NaN, so an unset width falls back to
        // the laid-out one: SrcWidth NaN with ActWidth 120 gives width 120.
        double width = (SrcWidth.Equals(double.NaN) ? ActWidth : SrcWidth);
        double height = (SrcHeight.Equals(double.NaN) ? ActHeight : SrcHeight);
        // Projects the local origin (0,0) rather than SrcLeft/SrcTop, so any offset of the box
        // must come from the transform itself.
        Point l0 = transform.Transform(new Point(0, 0));
        RectTop = l0.Y;
        RectLeft = l0.X;

        // Width and height come from edge lengths, not corner differences, so they stay positive
        // under rotation. With a 90° rotation, scale 2, width 10 and height 4, l1 is (0,20) and l2
        // is (-8,20). That makes v1 (0,20) and v2 (-8,0), so RectWidth is 20 and RectHeight is 8.
        Point l1 = transform.Transform(new Point(width, 0));
        Point l2 = transform.Transform(new Point(width, height));
        var v1 = l1 - l0;
        var v2 = l2 - l1;
        RectWidth = v1.Length;
        RectHeight = v2.Length;
        // Signed angle in degrees from the x axis to the top edge: 90 in the example above, 0 for
        // an unrotated transform.
        RectRotation = Vector.AngleBetween(new Vector(1, 0), v1);
    }
}
