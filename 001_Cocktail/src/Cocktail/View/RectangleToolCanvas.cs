/*
 * Computes where a rectangle given in LayoutView coordinates lands in SelectionView coordinates,
 * and publishes the LayoutView-to-SelectionView transform as VisualTransform. A change to any Src*
 * input sets a force flag and queues one deferred recompute on the dispatcher. Assigning a
 * UIElement as SelectionView recomputes immediately. The recompute is skipped when the matrix
 * equals m_lastTransform and nothing forced it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cocktail.View;

public class RectangleToolCanvas : Canvas
{
    public RectangleToolCanvas()
    { }

    /// <summary>
    /// Rectangle inputs in LayoutView coordinates; each change forces and queues a recompute.
    /// </summary>
    public static readonly DependencyProperty SrcLeftProperty =
        DependencyProperty.Register(nameof(SrcLeft), typeof(double), typeof(RectangleToolCanvas),
             new PropertyMetadata(0.0, OnRectInputPropertyChanged));

    public static readonly DependencyProperty SrcTopProperty =
        DependencyProperty.Register(nameof(SrcTop), typeof(double), typeof(RectangleToolCanvas),
             new PropertyMetadata(0.0, OnRectInputPropertyChanged));

    public static readonly DependencyProperty SrcWidthProperty = 
        DependencyProperty.Register(nameof(SrcWidth), typeof(double), typeof(RectangleToolCanvas), 
             new PropertyMetadata(0.0, OnRectInputPropertyChanged));

    public static readonly DependencyProperty SrcHeightProperty = 
        DependencyProperty.Register(nameof(SrcHeight), typeof(double), typeof(RectangleToolCanvas), 
             new PropertyMetadata(0.0, OnRectInputPropertyChanged));

    /// <summary>
    /// Outputs written by UpdateVisualTransform; they have no callbacks, so writing them triggers
    /// no further update.
    /// </summary>
    public static readonly DependencyProperty RectLeftProperty =
        DependencyProperty.Register(nameof(RectLeft), typeof(double), typeof(RectangleToolCanvas),
             new PropertyMetadata(0.0));

    public static readonly DependencyProperty RectTopProperty = 
        DependencyProperty.Register(nameof(RectTop), typeof(double), typeof(RectangleToolCanvas),
             new PropertyMetadata(0.0));

    public static readonly DependencyProperty RectWidthProperty =
        DependencyProperty.Register(nameof(RectWidth), typeof(double), typeof(RectangleToolCanvas),
             new PropertyMetadata(0.0));

    public static readonly DependencyProperty RectHeightProperty = 
        DependencyProperty.Register(nameof(RectHeight), typeof(double), typeof(RectangleToolCanvas),
             new PropertyMetadata(0.0));

    /// <summary>
    /// Stays the identity until both views are set and a transform has been computed.
    /// </summary>
    public static readonly DependencyProperty VisualTransformProperty = 
        DependencyProperty.Register(nameof(VisualTransform), typeof(Transform), typeof(RectangleToolCanvas),
             new PropertyMetadata(Transform.Identity));

    /// <summary>
    /// No change callback: assigning LayoutView alone recomputes nothing until the next Src change
    /// or SelectionView assignment.
    /// </summary>
    public static readonly DependencyProperty LayoutViewProperty =
        DependencyProperty.Register(nameof(LayoutView), typeof(FrameworkElement), typeof(RectangleToolCanvas),
             new PropertyMetadata());

    public static readonly DependencyProperty SelectionViewProperty = 
        DependencyProperty.Register(nameof(SelectionView), typeof(FrameworkElement), typeof(RectangleToolCanvas),
             new PropertyMetadata(null, OnSelectionViewPropertyChanged));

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

    public Transform VisualTransform
    {
        get => (Transform)GetValue(VisualTransformProperty);
        set => SetValue(VisualTransformProperty, value);
    }

    public FrameworkElement LayoutView
    {
        get => (FrameworkElement)GetValue(LayoutViewProperty);
        set => SetValue(LayoutViewProperty, value);
    }

    public FrameworkElement SelectionView
    {
        get => (FrameworkElement)GetValue(SelectionViewProperty);
        set => SetValue(SelectionViewProperty, value);
    }

    /// <summary>
    /// Acts only when the new value is a UIElement, so clearing SelectionView leaves the outputs as
    /// they were. The update is not forced, so it recomputes only if the matrix differs from
    /// m_lastTransform.
    /// </summary>
    private static void OnSelectionViewPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is UIElement && d is RectangleToolCanvas driver)
        {
            driver.UpdateVisualTransform();
        }
    }

    /// <summary>
    /// Setting all four Src values in sequence forces the update but adds only one dispatcher call,
    /// because QueueOutputUpdate coalesces the requests.
    /// </summary>
    private static void OnRectInputPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RectangleToolCanvas driver)
        {
            driver.m_forceUpdate = true;
            driver.QueueOutputUpdate();
        }
    }

    private void QueueOutputUpdate()
    {
        // m_outputUpdateQueued stays true until UpdateOutput runs, so repeat calls before then add
        // nothing to the queue.
        if (!m_outputUpdateQueued)
        {
            m_outputUpdateQueued = true;
            // Loaded priority lets higher-priority dispatcher work such as layout and rendering
            // run first, so the transform reflects the current layout.
            Dispatcher.BeginInvoke(new Action(UpdateOutput), System.Windows.Threading.DispatcherPriority.Loaded);
        }
    }

    private void UpdateVisualTransform()
    {
        // Without both views there is no transform to apply, and the outputs keep their previous
        // values.
        if (LayoutView is not null && SelectionView is not null)
        {
            try
            {
                // TransformToVisual throws when the views share no common visual ancestor, and the
                // cast throws if the result is not a MatrixTransform. Either way the catch below
                // leaves all outputs untouched.
                var t = ((MatrixTransform)LayoutView.TransformToVisual(SelectionView)).Value;
                if (m_forceUpdate || !t.Equals(m_lastTransform))
                {
                    // Clearing the flag here means one forced change yields one recompute even
                    // when the matrix is unchanged.
                    m_forceUpdate = false;
                    m_lastTransform = t;
                    VisualTransform = new MatrixTransform(t);
                    Point l0 = VisualTransform.Transform(new Point(SrcLeft, SrcTop));
                    RectTop = l0.Y;
                    RectLeft = l0.X;
                    // Size is the offset between the transformed top-left and bottom-right
                    // corners. With scale 2, offset (10,0) and Src (5,5,20,10), l0 is (20,10) and
                    // l1 is (60,30), so RectWidth is 40 and RectHeight is 20. Under rotation this
                    // is the corner-to-corner offset, not an edge length, and a flip makes it
                    // negative.
                    Point l1 = VisualTransform.Transform(new Point(SrcLeft + SrcWidth, SrcTop + SrcHeight));
                    RectWidth = l1.X - RectLeft;
                    RectHeight = l1.Y - RectTop;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Runs from the dispatcher; clearing the flag after the update lets the next input change
    /// queue a new call.
    /// </summary>
    private void UpdateOutput()
    {
        UpdateVisualTransform();
        m_outputUpdateQueued = false;
    }

    /// <summary>
    /// Set by any Src change so that the next recompute runs even if the matrix is the same.
    /// </summary>
    private bool m_forceUpdate;
    private bool m_outputUpdateQueued;
    /// <summary>
    /// Matrix from the last recompute that got past the cast, compared with the current one to skip
    /// repeat work.
    /// </summary>
    private Matrix m_lastTransform;
}
