/*
 * Turns a brush holder model into a WPF Brush for display. When the current brush model is a
 * visual that names a layer, it builds a separate copy of the layout, renders that layer in a
 * preview control and wraps it in a VisualBrush, watching the layer's properties and any linked
 * brush designs so the brush is rebuilt when they change. Otherwise it shows the model's brush,
 * soft-proofed when proofing is on. Rebuilds triggered by tile changes are merged into one
 * background dispatcher call, and soft-proof changes from other threads are moved onto the UI
 * thread. Release detaches from the static soft-proof event and from the tile layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Cocktail.Model.BrushModel;
using Velmetix;
using Velmetix.Core;
using Velmetix.Core.Undo;
using System.Windows.Threading;
using Cocktail.View;
using Cocktail.Model;
using Cocktail.Model.Layers;

namespace Cocktail.ViewModel.LayoutEditor
{
    public class BrushHolderViewModel : ViewModelBase
    {
        private BrushHolder m_model;
        private LayerViewModel m_parentLayer;
        private Brush m_brush;

        private LayoutViewModel m_layout;
        /// <summary>
        /// Set while a tile rebuild is queued, so further change notifications in the same burst do
        /// not queue more.
        /// </summary>
        private bool m_delayUpdatingPreview;

        public BrushHolderViewModel(Model.BrushModel.BrushHolder model, IUndoContext undoContext, LayerViewModel parentLayer)
            : base(model, undoContext)
        {
            Model = model as Model.BrushModel.BrushHolder;

            ParentLayer = parentLayer;

            // Left null when there is no undo context or its owner is not a layout; visual brushes
            // then show as transparent.
            if (undoContext != null) m_layout = undoContext.Owner as LayoutViewModel;

            RefreshBrush();
            (Model as Base).PropertyChanged += Model_PropertyChanged;

            // Static event: its delegate keeps this instance reachable until Release unsubscribes
            // it.
            CmykConversion.SoftProofChanged += RefreshBrushForSoftProof;
        }

        private void RefreshBrushForSoftProof()
        {
            // Guards against a notification that arrives after Release has cleared the model.
            if (Model == null) return;

            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // Called off the UI thread, the refresh is queued on the dispatcher and this call
            // returns; the queued call runs the same checks again.
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RefreshBrushForSoftProof), DispatcherPriority.Background);
                return;
            }

            RefreshBrush();
        }

        public BrushHolder Model
        {
            get
            {
                return m_model;
            }
            private set
            {
                m_model = value;
            }
        }

        public LayerViewModel ParentLayer
        {
            get
            {
                return m_parentLayer;
            }
            private set
            {
                m_parentLayer = value;
            }
        }

        public Brush Brush
        {
            get
            {
                return m_brush;
            }
            protected set
            {
                m_brush = value;
                OnPropertyChanged("Brush");
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Brush")
                RefreshBrush();
        }

        /// <summary>
        /// Undoes every subscription made in RefreshBrush and the constructor, including the static
        /// soft-proof one, which would otherwise keep referencing this object.
        /// </summary>
        public override void Release()
        {
            if (m_tileLayer != null)
            {
                foreach (var prop in m_tileLayer.Properties)
                {
                    prop.Value.ValueChanged -= TileLayer_PropertyChanged;

                    if (prop.Value.Value is DataLink<BrushHolder> dataLink)
                    {
                        (dataLink.DesignValue as Base).PropertyChanged -= DesignValue_PropertyChanged;
                    }
                }
            }
            m_tileLayer = null;
            m_tileLayout?.Release();
            m_tileLayout = null;

            if (Model != null)
            {
                (Model as Base).PropertyChanged -= Model_PropertyChanged;
            }
            CmykConversion.SoftProofChanged -= RefreshBrushForSoftProof;
            ParentLayer = null;
            Model = null;
            m_layout = null;

            base.Release();
        }

        private void TileLayer_PropertyChanged(object sender, ValueChangedEventArgs e)
        {
            RefreshTilePreview();
        }

        private void DesignValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshTilePreview();
        }

        private LayerViewModel m_tileLayer = null;
        private LayoutViewModel m_tileLayout = null;
        private void RefreshBrush()
        {
            //Identify current brush model
            var model = Model.CurrentBrushModel;

            if (model is Model.BrushModel.Visual vis)
            {
                // Needs both a layout to copy and a layer id; otherwise the brush is transparent.
                if (m_layout is not null && !String.IsNullOrEmpty(vis.LayerId))
                {
                    // A separate layout view model with no undo context, so the flags set on the
                    // preview layer below stay on this copy.
                    var newLayout = new LayoutViewModel(m_layout.Model, null);

                    // Handlers come off the previous tile layer before its layout is released, so
                    // the old layer stops triggering rebuilds.
                    if (m_tileLayer != null)
                    {
                        foreach (var prop in m_tileLayer.Properties)
                        {
                            prop.Value.ValueChanged -= TileLayer_PropertyChanged;

                            if (prop.Value.Value is DataLink<BrushHolder> dataLink)
                            {
                                (dataLink.DesignValue as Base).PropertyChanged -= DesignValue_PropertyChanged;
                            }
                        }
                    }

                    m_tileLayout?.Release();
                    m_tileLayout = newLayout;
                    m_tileLayer = newLayout.GetLayerById(vis.LayerId);

                    if (m_tileLayer != null)
                    {
                        foreach (var prop in m_tileLayer.Properties)
                        {
                            // Any value change on the tile layer, or on a linked brush design it
                            // uses, schedules a rebuild through RefreshTilePreview.
                            prop.Value.ValueChanged += TileLayer_PropertyChanged;

                            if (prop.Value.Value is DataLink<BrushHolder> dataLink)
                            {
                                (dataLink.DesignValue as Base).PropertyChanged += DesignValue_PropertyChanged;
                            }
                        }

                        m_tileLayer.IsEnabledOverrideValue = true;
                        m_tileLayer.IsEnabledOverridden = true;

                        // Renders only this one layer, with no data source or item id, in the
                        // project's default language.
                        var displayControl = new PreviewControl() {
                            AutoSetLayout = false,
                            DataSource = null,
                            ItemId = String.Empty,
                            CurrentLanguage = Globals.Instance.CurrentProject.DefaultLanguage,
                            Margin = new Thickness(0.0)
                        };

                        displayControl.SetLayer(m_tileLayer);

                        Brush b = new VisualBrush(displayControl)
                        {
                            Stretch = vis.Stretch,
                            TileMode = vis.TileMode
                        };

                        // A viewport is set only when the brush tiles or is not stretched.
                        if (b is TileBrush tb && 
                            (tb.TileMode != TileMode.None || tb.Stretch == Stretch.None))
                        {
                            // Tile size comes from the layer: lines use the whole layout,
                            // rectangle layers their own width and height, shapes their bounds,
                            // falling back to the layout size when the bounds are empty.
                            double width = 0.0, height = 0.0;
                            if (m_tileLayer is LineLayerViewModel)
                            { 
                                width = newLayout.Model.Width;
                                height = newLayout.Model.Height;
                            }
                            else if (m_tileLayer.Model is BaseRectangleLayer baseRectangleLayer)
                            {
                                width = (double)baseRectangleLayer.Width;
                               height = (double)baseRectangleLayer.Height;
                            }
                            else if (m_tileLayer.Model is ShapeLayer layer)
                            {
                                var bounds = layer.GetBounds();
                                width = bounds.IsEmpty ? newLayout.Model.Width : bounds.Width;
                                height = bounds.IsEmpty ? newLayout.Model.Height : bounds.Height;
                            }
                            else
                            {
                                width = newLayout.Model.Width;
                                height = newLayout.Model.Height;
                            }

                            //Setup the visual tile viewport
                            tb.ViewportUnits = BrushMappingMode.Absolute;
                            // Absolute units: a 200 by 100 rectangle layer gives a viewport of
                            // 0,0,200,100, so each tile is the layer's own size in the painted
                            // element's coordinates rather than a fraction of its bounds.
                            tb.Viewport = new Rect(0.0, 0.0, width, height);
                        }

                        Brush = b;
                    }
                    else
                    { 
                        Brush = Brushes.Transparent;
                    }
                }
                else
                {
                    Brush = Brushes.Transparent;
                }
            }
            else
            {
                // Every non-visual brush model uses the holder's Brush, proofed when applicable.
                Brush = ApplySoftProofIfApplicable(Model.Brush);
            }
        }

        /// <summary>
        /// Returns a proofed copy of the brush when soft proof is active, otherwise the original brush.
        /// </summary>
        private static Brush ApplySoftProofIfApplicable(Brush brush)
        {
            // The original brush is returned as is when it is null, proofing is off or no
            // conversion is set.
            if (brush == null || !CmykConversion.SoftProof || CmykConversion.Current == null)
                return brush;

            if (brush is SolidColorBrush solid)
            {
                // A new brush carries the proofed colour, so the model's brush is left unchanged;
                // opacity is copied because only the colour is converted, and freezing makes the
                // result immutable.
                var proofedBrush = new SolidColorBrush(CmykConversion.Current.Proof(solid.Color));
                proofedBrush.Opacity = solid.Opacity;
                proofedBrush.Freeze();
                return proofedBrush;
            }

            if (brush is LinearGradientBrush linearBrush)
            {
                // Cloned before proofing because ProofAllGradientStops edits stops in place; brush
                // types not matched here pass through unproofed.
                var cloned = linearBrush.Clone();
                ProofAllGradientStops(cloned.GradientStops);
                cloned.Freeze();
                return cloned;
            }

            if (brush is RadialGradientBrush radialBrush)
            {
                var cloned = radialBrush.Clone();
                ProofAllGradientStops(cloned.GradientStops);
                cloned.Freeze();
                return cloned;
            }

            return brush;
        }

        private static void ProofAllGradientStops(GradientStopCollection stops)
        {
            // Modifies the given collection directly; both callers pass stops from a clone.
            foreach (var stop in stops)
                stop.Color = CmykConversion.Current.Proof(stop.Color);
        }

        /// <summary>
        /// Debounce: the first change sets the flag and queues RefreshTilePreviewDelayed at
        /// background priority; later changes before it runs return at once, so a burst yields a
        /// single rebuild.
        /// </summary>
        private void RefreshTilePreview()
        {
            if (m_delayUpdatingPreview)
                return;

            m_delayUpdatingPreview = true;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(RefreshTilePreviewDelayed), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void RefreshTilePreviewDelayed()
        {
            // Skips the rebuild once Release has cleared the model.
            if (Model == null) return;
            RefreshBrush();
            // Cleared after the rebuild, so the next change can queue another one.
            m_delayUpdatingPreview = false;
        }
    }
}
