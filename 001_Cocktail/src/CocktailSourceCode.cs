/*
 * WPF view classes for Cocktail: a template selector driven by a global setting, a line control
 * that sizes itself to the span between two endpoints, two line classes that map source endpoints
 * through a matrix into display coordinates, an image control with bindable display settings, and
 * a macro editor that passes new and delete commands to its data context. In LineTool,
 * source-coordinate changes and layout updates feed one path: changes set forceUpdate, layout
 * updates queue UpdateVisualTransform on the dispatcher, and that method rebuilds the
 * LayoutView-to-SelectionView matrix and rewrites X1..Y2. LineManipulator has the same source and
 * result properties but only supplies ApplyTransform, which maps the source points through a given
 * matrix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Cocktail.ViewModel;

namespace Cocktail.View
{
    /// <summary>
    /// Picks a template for library items from Globals.Instance.Settings rather than from the item,
    /// so every item shown at one time gets the same template kind.
    /// </summary>
    public class LibraryViewModeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DetailsModeTemplate { get; set; }
        public DataTemplate ThumbnailsModeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Neither item nor container is read; the global view mode alone decides.
            if (Globals.Instance.Settings.Model.SetLibraryViewMode == SetLibraryViewMode.Details)
            {
                MainWindowViewModel mwvm = Globals.Instance.MainWindowVM;
                // Before the details template is returned, CopyDataSourceCellValues is called on
                // every item of every set in the project. This full walk repeats on each call in
                // details mode, so 3 sets of 100 items mean 300 calls for every item the selector
                // is asked about.
                for (int i = 0; i < mwvm.Project.Sets.Count; i++)
                {
                    for (int j = 0; j < mwvm.Project.Sets[i].AllItems.Count; j++)
                    {
                        mwvm.Project.Sets[i].AllItems[j].CopyDataSourceCellValues();
                    }
                }

                return DetailsModeTemplate;
            }
            else
            {
                // The thumbnails path returns at once and makes no CopyDataSourceCellValues calls.
                return ThumbnailsModeTemplate;
            }
        }
    }
}

namespace Cocktail.View
{
    public partial class LineControl : UserControl
    {
        public LineControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The four endpoint coordinates default to 0 and use plain PropertyMetadata with no layout
        /// options, so setting them does not by itself request a new measure or render pass.
        /// </summary>
        public static readonly DependencyProperty X1Property =
          DependencyProperty.Register("X1", typeof(double), typeof(LineControl),
                                             new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(LineControl),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(double), typeof(LineControl),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(double), typeof(LineControl),
                                               new PropertyMetadata((double)0));

        /// <summary>
        /// Stroke and StrokeThickness carry AffectsMeasure, AffectsArrange and AffectsRender, so a
        /// new brush or thickness makes WPF redo measure, arrange and render for this control; the
        /// thickness defaults to 1.0.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(LineControl),
                                               new FrameworkPropertyMetadata(null,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsArrange |
                                                   FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(LineControl),
                                               new FrameworkPropertyMetadata((double)1.0,
                                                   FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                   FrameworkPropertyMetadataOptions.AffectsArrange |
                                                   FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// ReportErrors defaults to false; nothing shown in this class reads it.
        /// </summary>
        public static readonly DependencyProperty ReportErrorsProperty =
            DependencyProperty.Register("ReportErrors", typeof(bool), typeof(LineControl),
                                               new PropertyMetadata(false));

        public double X1
        {
            get => (double)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public double Y1
        {
            get => (double)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public double X2
        {
            get => (double)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public double Y2
        {
            get => (double)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public double StrokeThickness
        {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        public bool ReportErrors
        {
            get => (bool)GetValue(ReportErrorsProperty);
            set => SetValue(ReportErrorsProperty, value);
        }

        /// <summary>
        /// The constraint is ignored and the desired size is the absolute span of the endpoints, so
        /// the line's direction does not matter. For X1=10, Y1=2, X2=4, Y2=8 this gives
        /// Math.Abs(4-10)=6 and Math.Abs(8-2)=6, a 6 by 6 size; stroke thickness is not added.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            // this function doesn't involve any rendering - it just computes the
            // desired size of the line. WPF insists that this
            // value is returned as a finite number so compute absolute values and then
            // return the size
            double requiredHeight = Math.Abs(Y2 - Y1);
            return new Size(Math.Abs(X2 - X1), requiredHeight);
        }

    }
}

namespace Cocktail.View
{
    public partial class LineManipulator : ManipulatorViewBase
    {
        public LineManipulator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Src coordinates are the input points; each change runs
        /// OnInvalidatedDependencyPropertyChanged. X1..Y2 below hold the transformed results and
        /// have no callback, so writing them in ApplyTransform does not set the flag again.
        /// </summary>
        public static readonly DependencyProperty SrcX1Property =
            DependencyProperty.Register("SrcX1", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty SrcY1Property =
            DependencyProperty.Register("SrcY1", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty SrcX2Property =
            DependencyProperty.Register("SrcX2", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty SrcY2Property =
            DependencyProperty.Register("SrcY2", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(double), typeof(LineManipulator),
                                               new PropertyMetadata((double)0));

        public double SrcX1
        {
            get => (double)GetValue(SrcX1Property);
            set => SetValue(SrcX1Property, value);
        }

        public double SrcY1
        {
            get => (double)GetValue(SrcY1Property);
            set => SetValue(SrcY1Property, value);
        }

        public double SrcX2
        {
            get => (double)GetValue(SrcX2Property);
            set => SetValue(SrcX2Property, value);
        }

        public double SrcY2
        {
            get => (double)GetValue(SrcY2Property);
            set => SetValue(SrcY2Property, value);
        }

        public double X1
        {
            get => (double)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public double Y1
        {
            get => (double)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public double X2
        {
            get => (double)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public double Y2
        {
            get => (double)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
        }

        /// <summary>
        /// Only a LineManipulator sender sets m_forceUpdate; any other sender is ignored.
        /// </summary>
        private static void OnInvalidatedDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LineManipulator? LineManipulator = sender as LineManipulator;
            if (LineManipulator != null)
            {
                // we want changes in the source coordinates to force an update
                // of the transformed points on the next layout pass
                LineManipulator.m_forceUpdate = true;
            }
        }

        /// <summary>
        /// Both source points go through the same transform and the results are written to X1..Y2.
        /// With a matrix that scales by 2 and then translates by (5,10), source (1,2) becomes X1=7,
        /// Y1=14.
        /// </summary>
        protected override void ApplyTransform(MatrixTransform transform)
        {
            var firstPoint = transform.Transform(new Point(SrcX1, SrcY1));
            X1 = firstPoint.X;
            Y1 = firstPoint.Y;

            var secondPoint = transform.Transform(new Point(SrcX2, SrcY2));
            X2 = secondPoint.X;
            Y2 = secondPoint.Y;
        }
    }
}

namespace Cocktail.View
{
    public partial class LineTool : UserControl
    {
        public LineTool()
        {
            InitializeComponent();
        }

        /// <summary>
        /// As in LineManipulator, the four Src properties are inputs whose changes set forceUpdate,
        /// and the X1..Y2 properties below are outputs written only by UpdateVisualTransform.
        /// </summary>
        public static readonly DependencyProperty SrcX1Property =
            DependencyProperty.Register("SrcX1", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty SrcY1Property =
            DependencyProperty.Register("SrcY1", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty SrcX2Property =
            DependencyProperty.Register("SrcX2", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty SrcY2Property =
            DependencyProperty.Register("SrcY2", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0, OnInvalidatedDependencyPropertyChanged));

        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0));

        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2", typeof(double), typeof(LineTool),
                                               new PropertyMetadata((double)0));

        /// <summary>
        /// VisualTransform starts as Transform.Identity and is replaced with a new MatrixTransform
        /// each time UpdateVisualTransform finds the matrix changed or forced.
        /// </summary>
        public static readonly DependencyProperty VisualTransformProperty =
            DependencyProperty.Register("VisualTransform", typeof(Transform), typeof(LineTool),
                                               new PropertyMetadata(Transform.Identity));

        /// <summary>
        /// LayoutView is the element whose coordinate space the Src points are in; SelectionView is
        /// the target space. Only SelectionView has a change callback, so a new LayoutView takes
        /// effect at the next layout update.
        /// </summary>
        public static readonly DependencyProperty LayoutViewProperty =
            DependencyProperty.Register("LayoutView", typeof(FrameworkElement), typeof(LineTool),
                                               new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionViewProperty =
            DependencyProperty.Register("SelectionView", typeof(FrameworkElement), typeof(LineTool),
                                               new PropertyMetadata(null, OnSelectionViewChanged));

        public double SrcX1
        {
            get => (double)GetValue(SrcX1Property);
            set => SetValue(SrcX1Property, value);
        }

        public double SrcY1
        {
            get => (double)GetValue(SrcY1Property);
            set => SetValue(SrcY1Property, value);
        }

        public double SrcX2
        {
            get => (double)GetValue(SrcX2Property);
            set => SetValue(SrcX2Property, value);
        }

        public double SrcY2
        {
            get => (double)GetValue(SrcY2Property);
            set => SetValue(SrcY2Property, value);
        }

        public double X1
        {
            get => (double)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public double Y1
        {
            get => (double)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        public double X2
        {
            get => (double)GetValue(X2Property);
            set => SetValue(X2Property, value);
        }

        public double Y2
        {
            get => (double)GetValue(Y2Property);
            set => SetValue(Y2Property, value);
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
        /// visualTransformMatrix caches the last applied matrix so unchanged layouts skip the
        /// rewrite. forceUpdate makes the next update run even when the matrix is unchanged.
        /// layoutUpdateCalled is true while one dispatcher update is queued.
        /// </summary>
        private Matrix visualTransformMatrix;
        private bool forceUpdate = false;
        private bool layoutUpdateCalled = false;

        /// <summary>
        /// The transform is recomputed at once only when the new value is a UIElement; setting
        /// SelectionView to null leaves X1..Y2 and VisualTransform as they were.
        /// </summary>
        private static void OnSelectionViewChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is UIElement)
            {
                LineTool? LineTool = sender as LineTool;
                if (LineTool != null)
                {
                    LineTool.UpdateVisualTransform();
                }
            }
        }

        /// <summary>
        /// The flag only marks the change; the endpoints are recomputed when UpdateVisualTransform
        /// next runs, either after a layout update or on a SelectionView change.
        /// </summary>
        private static void OnInvalidatedDependencyPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            LineTool? LineTool = sender as LineTool;
            if (LineTool != null)
            {
                // we want changes in the source coordinates to force an update
                // of the transformed points on the next layout pass
                LineTool.forceUpdate = true;
            }
        }

        /// <summary>
        /// LayoutUpdated is raised for layout passes across the dispatcher, not only this
        /// control's, so the handler is attached only while loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            LayoutUpdated += Visual_LayoutUpdated;
        }

        /// <summary>
        /// Detaching on unload stops further update requests for a control no longer in the tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            LayoutUpdated -= Visual_LayoutUpdated;
        }

        /// <summary>
        /// Called when the UI layout of our parent is updated.
        /// </summary>
        /// <param name="sender">The parent control of this control.</param>
        /// <param name="e">Unused event arguments.</param>
        public void Visual_LayoutUpdated(object? sender, EventArgs e)
        {
            // The guard means at most one update is queued: a drag that causes many layout passes
            // before the dispatcher reaches Loaded priority yields a single UpdateVisualTransform
            // call.
            if (!layoutUpdateCalled)
            {
                layoutUpdateCalled = true;
                // Do not call this.UpdateVisualTransform synchronously
                // as the visual mapping can legitimately change at
                // this point (for example, as a result of an object drag).
                // It is better to wait until operations like dragging are
                // complete before updating the transform.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    UpdateVisualTransform();
                    // Clearing the flag only after the update lets the next layout pass queue a
                    // new one, and layout passes raised by setting X1..Y2 inside the update are
                    // folded into that next request.
                    layoutUpdateCalled = false;
                }));
            }
        }

        /// <summary>
        /// Update the visual transform based on how this control is
        /// positioned relative to its parent.
        /// </summary>
        private void UpdateVisualTransform()
        {
            // Without both views and a loaded control there is nothing to map between, so the call
            // does nothing and forceUpdate stays set for a later call.
            if (LayoutView != null && SelectionView != null && IsLoaded)
            {
                // TransformToVisual returns a GeneralTransform; it is cast to Transform to read
                // its Matrix value.
                Matrix newMatrix = ((Transform)LayoutView.TransformToVisual(SelectionView)).Value;
                // The endpoints are rewritten only if a source coordinate changed since the last
                // update or the views moved relative to each other.
                if (forceUpdate || !newMatrix.Equals(visualTransformMatrix))
                {
                    forceUpdate = false;
                    visualTransformMatrix = newMatrix;
                    VisualTransform = new MatrixTransform(newMatrix);

                    // Each source point is mapped into SelectionView space. If LayoutView sits 20
                    // right and 30 below the SelectionView origin, source (5,5) gives X1=25,
                    // Y1=35.
                    var firstPoint = VisualTransform.Transform(new Point(SrcX1, SrcY1));
                    X1 = firstPoint.X;
                    Y1 = firstPoint.Y;

                    var secondPoint = VisualTransform.Transform(new Point(SrcX2, SrcY2));
                    X2 = secondPoint.X;
                    Y2 = secondPoint.Y;
                }
            }
        }

    }
}

namespace Cocktail.View
{
    public partial class LoadingImage : UserControl
    {
        public LoadingImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Source defaults to null; no code in this class reads Source, ShowWarning or the default
        /// sizes.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(LoadingImage),
            new UIPropertyMetadata(null));

        /// <summary>
        /// DefaultHeight and DefaultWidth both default to 0.
        /// </summary>
        public static readonly DependencyProperty DefaultHeightProperty =
            DependencyProperty.Register("DefaultHeight", typeof(double), typeof(LoadingImage),
            new UIPropertyMetadata(((double)(0))));

        public static readonly DependencyProperty DefaultWidthProperty =
            DependencyProperty.Register("DefaultWidth", typeof(double), typeof(LoadingImage),
            new UIPropertyMetadata(((double)(0))));

        public static readonly DependencyProperty ShowWarningProperty =
            DependencyProperty.Register("ShowWarning", typeof(bool), typeof(LoadingImage),
            new UIPropertyMetadata(false));

        /// <summary>
        /// Stretch defaults to Stretch.Uniform and ShowWarning to false.
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(LoadingImage),
            new UIPropertyMetadata(Stretch.Uniform));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public double DefaultHeight
        {
            get => (double)GetValue(DefaultHeightProperty);
            set => SetValue(DefaultHeightProperty, value);
        }

        public double DefaultWidth
        {
            get => (double)GetValue(DefaultWidthProperty);
            set => SetValue(DefaultWidthProperty, value);
        }

        public Stretch Stretch
        {
            get => (Stretch)GetValue(StretchProperty);
            set => SetValue(StretchProperty, value);
        }

        public bool ShowWarning
        {
            get => (bool)GetValue(ShowWarningProperty);
            set => SetValue(ShowWarningProperty, value);
        }

    }
}

namespace Cocktail.View
{
    public partial class MacrosEditor : UserControl
    {
        public MacrosEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// New macro is always enabled, even when the DataContext is not a MacroStoreViewModel.
        /// </summary>
        private void NewMacroCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void NewMacroExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The store comes from this control's DataContext; with any other DataContext the
            // command does nothing.
            MacroStoreViewModel? msvm = this.DataContext as MacroStoreViewModel;
            if (msvm != null)
            {
                msvm.NewMacro();
            }
            // The event is marked handled whether or not a macro was created, so the command does
            // not reach outer handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Always reports the bound command as able to run.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// The macro to delete is taken from the element that raised the command, not from a
        /// selection.
        /// </summary>
        private void DeleteMacroExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            MacroStoreViewModel? msvm = this.DataContext as MacroStoreViewModel;
            if (msvm != null)
            {
                // OriginalSource must be a FrameworkElement whose DataContext is a MacroViewModel;
                // otherwise nothing is removed.
                FrameworkElement? element = e.OriginalSource as FrameworkElement;
                if (element != null)
                {
                    MacroViewModel? macroItem = element.DataContext as MacroViewModel;
                    if (macroItem != null)
                    {
                        // Removal uses the view model's Model, so the macro is taken out of the
                        // store's Macros collection.
                        msvm.Macros.Remove(macroItem.Model);
                    }
                }
            }
            // As with new macro, the event is marked handled even when nothing was removed.
            e.Handled = true;
        }
    }
}
