/*
 * Keeps a transform that maps the `Visual` element into `SelectionView` coordinates and passes it
 * to subclasses through `ApplyTransform`. While loaded, each layout pass asks for an update, and
 * so does a new element in `SelectionView` or `LayoutView`. These requests collapse into a single
 * queued dispatcher callback. That callback shows the control only while the select tool of a
 * layout tab is active. It computes the matrix, lets subclasses adjust it, and reapplies it only
 * when it changed or a forced update is pending. Mouse presses on handles are sent to the view
 * model with a position and cell taken from the enclosing layer container.
 */
using Cocktail.ViewModel.LayoutEditor;
using Cocktail.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Cocktail.View;

public abstract class ManipulatorViewBase : UserControl
{
    #region Overrides

    /// <summary>
    /// Set when `SelectionView` or `LayoutView` receives a new element, so the next update applies
    /// the matrix even if it equals the cached one; cleared once applied.
    /// </summary>
    protected bool m_forceUpdate;
    /// <summary>
    /// True while a dispatcher callback is queued, so a burst of layout passes yields one update
    /// instead of one per pass.
    /// </summary>
    private bool m_updateScheduled;

    protected abstract void ApplyTransform(MatrixTransform transform);

    #endregion

    #region Methods

    /// <summary>
    /// Last matrix handed to `ApplyTransform`, compared against the new one to skip redundant
    /// applications.
    /// </summary>
    private Matrix m_currentTransform = Matrix.Identity;

    protected ManipulatorViewBase()
    {
        // `LayoutUpdated` is attached only between `Loaded` and `Unloaded`, so a control removed
        // from the tree stops scheduling updates.
        Loaded += OnControlLoaded_;
        Unloaded += OnControlUnloaded_;
    }

    #endregion
    #region Dependency Properties

    public static readonly DependencyProperty VisualProperty =
        DependencyProperty.Register(nameof(Visual), typeof(FrameworkElement), typeof(ManipulatorViewBase), new PropertyMetadata(null));
    public static readonly DependencyProperty SelectionViewProperty =
        DependencyProperty.Register(nameof(SelectionView), typeof(FrameworkElement), typeof(ManipulatorViewBase), new PropertyMetadata(null, OnMatrixDependencyPropertyChanged_));
    public static readonly DependencyProperty LayoutViewProperty =
        DependencyProperty.Register(nameof(LayoutView), typeof(FrameworkElement), typeof(ManipulatorViewBase), new PropertyMetadata(null, OnMatrixDependencyPropertyChanged_));

    public FrameworkElement Visual
    {
        get => (FrameworkElement)GetValue(VisualProperty);
        set => SetValue(VisualProperty, value);
    }
    public FrameworkElement SelectionView
    {
        get => (FrameworkElement)GetValue(SelectionViewProperty);
        set => SetValue(SelectionViewProperty, value);
    }
    public FrameworkElement LayoutView
    {
        get => (FrameworkElement)GetValue(LayoutViewProperty);
        set => SetValue(LayoutViewProperty, value);
    }

    private static void OnMatrixDependencyPropertyChanged_(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only a new `UIElement` forces an update; clearing either property to null schedules
        // nothing.
        if (e.NewValue is UIElement)
        {
            if (d is ManipulatorViewBase view)
            {
                view.m_forceUpdate = true;
                view.ScheduleVisualUpdate();
            }
        }
    }

    #endregion

    #region Control event handling

    private void OnControlLoaded_(object sender, RoutedEventArgs e)
    {
        LayoutUpdated += OnLayoutUpdated_;
        OnControlLoaded();
    }

    private void OnControlUnloaded_(object sender, RoutedEventArgs e)
    {
        LayoutUpdated -= OnLayoutUpdated_;
        OnControlUnloaded();
    }

    protected virtual void OnControlLoaded() { }
    protected virtual void OnControlUnloaded() { }

    #endregion

    #region Scheduling

    private void OnLayoutUpdated_(object? sender, EventArgs e)
    {
        ScheduleVisualUpdate();
    }

    protected virtual void ScheduleVisualUpdate()
    {
        if (m_updateScheduled)
            return;

        m_updateScheduled = true;

        // `Loaded` priority is below `Render`, so the callback runs after pending layout and
        // render work and sees final positions.
        Dispatcher.BeginInvoke(() =>
        {
            UpdateVisualTransform();
            // Cleared only after the update, so requests made while a callback is queued are
            // dropped rather than queued twice.
            m_updateScheduled = false;
        }, DispatcherPriority.Loaded);
    }

    #endregion

    #region Updating

    protected void UpdateVisualTransform()
    {
        // All three conditions must hold, meaning a selection view is set, the current tab is a
        // `LayoutViewModel` and its tool is a `SelectToolViewModel`; otherwise the control is
        // collapsed.
        if (SelectionView != null
            && Globals.Instance.CurrentTabItem is LayoutViewModel lvm
            && lvm.CurrentTool is SelectToolViewModel 
        )
        {
            if(Visibility == Visibility.Collapsed)
                Visibility = Visibility.Visible; 

            // The control is made visible before these checks, so it stays visible even when no
            // transform can be computed.
            if (DataContext == BindingOperations.DisconnectedSource || Visual == null || !HasContent()) return;

            if (Visual is { DataContext: var visualDataContext } && visualDataContext != BindingOperations.DisconnectedSource)
            {
                // `TransformToVisual` returns a `GeneralTransform`; the cast to `Transform` is
                // needed to read its matrix, which subclasses may then adjust.
                var matrix = AdjustDisplayMatrix(((Transform)Visual.TransformToVisual(SelectionView)).Value);

                if (!m_forceUpdate && matrix.Equals(m_currentTransform)) return;

                m_forceUpdate = false;
                m_currentTransform = matrix;
                ApplyTransform(new MatrixTransform(matrix));
            }
            else
            {
                OnVisualDataContextDisconnected();
            }
        }
        else
        {
            if (Visibility != Visibility.Collapsed) Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>Lays the handles out again where they are (no new transform to apply).</summary>
    protected void UpdateAnchorLayoutTransforms() => InvalidateArrange();

    /// <summary>Measures the control again, so handles reaching past the box are taken into account.</summary>
    protected void InvalidateControlBoxMarginOverhang() => InvalidateMeasure();

    protected virtual Matrix AdjustDisplayMatrix(Matrix visualToSelection) => visualToSelection;
    protected virtual bool HasContent() => true;
    protected virtual void OnVisualDataContextDisconnected() { }

    #endregion

    #region Handle_ event handlers

    /// <summary>
    /// Reacts only to elements tagged with a `ManipulatorHandle` whose data context is a
    /// `ManipulatorViewModel`. The cell defaults to the container's full size, for example
    /// 0,0,400,300, unless the container is an `ICellPanel`, which supplies the cell of the layer's
    /// data.
    /// </summary>
    protected void Handle_MouseButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.Source is FrameworkElement fe && fe.Tag is ManipulatorHandle handle &&
            fe.DataContext is ManipulatorViewModel data)
        {
            var layerContainer = FindLayerContainer(data.Layer.Model.Visual);
            if (layerContainer == null) return;
            var cell = new Rect(0, 0, layerContainer.ActualWidth, layerContainer.ActualHeight);
            if (layerContainer is ICellPanel cp)
                cell = cp.GetCellRect(data!.Layer.Model.Visual.DataContext);
            data.LeftButtonDown(handle, e.GetPosition(layerContainer), cell);
            e.Handled = true;
        }
    }

    /// <summary>
    /// Walks up visual parents recursively and returns the first `FrameworkElement` whose `Tag`
    /// equals the marker string, or null once the root is passed.
    /// </summary>
    protected static FrameworkElement FindLayerContainer(DependencyObject obj)
    {
        if (VisualTreeHelper.GetParent(obj) is { } parent)
        {
            if (parent is FrameworkElement { Tag: not null } cp && cp.Tag.Equals("CocktailVisualObject"))
                return cp;

            return FindLayerContainer(parent);
        }

        return null;
    }

    #endregion
}
