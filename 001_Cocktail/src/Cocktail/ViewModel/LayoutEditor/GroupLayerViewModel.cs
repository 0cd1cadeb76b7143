using Cocktail.Model.Layers;

using Velmetix.Core;
using Velmetix.Core.Undo;

using System;
using System.Windows;
using System.Windows.Media;

namespace Cocktail.ViewModel.LayoutEditor
{
    /// <summary>
    /// Group layer view model that works out the size, scale and offset of the content container so
    /// that content of natural size fits the layer bounds according to Stretch and the content
    /// alignment.
    /// </summary>
    public class GroupLayerViewModel : BaseGroupLayerViewModel
    {
        BrushHolderViewModel background;

        BrushHolderViewModel opacityMask;

        private double contentWidth;

        private double contentHeight;

        private double contentScaleX;

        private double contentScaleY;

        private double contentOffsetX;

        private double contentOffsetY;

        public GroupLayerViewModel(GroupLayer layer, IUndoContext undoContext, ViewModelBase parent)
            : base(layer, undoContext, parent)
        {
            // Sensible default scale factors; will be refreshed on first update.
            contentScaleX = 1;
            contentScaleY = 1;
            Background = new BrushHolderViewModel(layer.Background.DesignValue, undoContext, this);
            OpacityMask = new BrushHolderViewModel(layer.OpacityMask.DesignValue, undoContext, this);
            // Recompute the fit geometry whenever the Stretch setting changes, the
            // layer is resized, its natural dimensions change, or the alignment
            // properties change.
            Properties["Stretch"]["DesignValue"].ValueChanged += Group_StretchChanged;
            Properties["Width"]["DesignValue"].ValueChanged += Group_FitChanged;
            Properties["Height"]["DesignValue"].ValueChanged += Group_FitChanged;
            Properties["NaturalWidth"].ValueChanged += Group_FitChanged;
            Properties["NaturalHeight"].ValueChanged += Group_FitChanged;
            Properties["HorizontalContentAlignment"]["DesignValue"].ValueChanged += Group_FitChanged;
            Properties["VerticalContentAlignment"]["DesignValue"].ValueChanged += Group_FitChanged;
            // Runs once here so the Content* values are valid before any property changes. With
            // Stretch None the result is the layer size at scale 1.
            UpdateFit();
        }
        #region IUpdateViewModel
        public BrushHolderViewModel Background { get => background; set => background = value; }
        public BrushHolderViewModel OpacityMask { get => opacityMask; set => opacityMask = value; }

        /// <summary>
        /// Width of the group's content container: the natural width when
        /// the content is stretched, otherwise the layer's Width.
        /// </summary>
        public double ContentWidth
        {
            get => contentWidth;
            private set
            {
                contentWidth = value;
                OnPropertyChanged("ContentWidth");
            }
        }

        /// <summary>
        /// Height of the group's content container (see ContentWidth).
        /// </summary>
        public double ContentHeight
        {
            get => contentHeight;
            private set
            {
                contentHeight = value;
                OnPropertyChanged("ContentHeight");
            }
        }

        /// <summary>
        /// Horizontal scale factor applied to the content container so
        /// that it fits the bounded area according to its Stretch setting.
        /// </summary>
        public double ContentScaleX
        {
            get => contentScaleX;
            private set
            {
                contentScaleX = value;
                OnPropertyChanged("ContentScaleX");
            }
        }

        /// <summary>
        /// Vertical scale factor applied to the content container (see
        /// ContentScaleX).
        /// </summary>
        public double ContentScaleY
        {
            get => contentScaleY;
            private set
            {
                contentScaleY = value;
                OnPropertyChanged("ContentScaleY");
            }
        }

        /// <summary>
        /// Horizontal offset of the scaled content container inside the
        /// bounded area, resulting from the Stretch and
        /// HorizontalContentAlignment settings.
        /// </summary>
        public double ContentOffsetX
        {
            get => contentOffsetX;
            private set
            {
                contentOffsetX = value;
                OnPropertyChanged("ContentOffsetX");
            }
        }

        /// <summary>
        /// Vertical offset of the scaled content container inside the
        /// bounded area (see ContentOffsetX).
        /// </summary>
        public double ContentOffsetY
        {
            get => contentOffsetY;
            private set
            {
                contentOffsetY = value;
                OnPropertyChanged("ContentOffsetY");
            }
        }
        #endregion

        #region IDispose
        public override void Release()
        {
            // Every subscription made in the constructor is removed here. A handler left attached
            // would keep this view model referenced by the property.
            Properties["Stretch"]["DesignValue"].ValueChanged -= Group_StretchChanged;
            Properties["Width"]["DesignValue"].ValueChanged -= Group_FitChanged;
            Properties["Height"]["DesignValue"].ValueChanged -= Group_FitChanged;
            Properties["NaturalWidth"].ValueChanged -= Group_FitChanged;
            Properties["NaturalHeight"].ValueChanged -= Group_FitChanged;
            Properties["HorizontalContentAlignment"]["DesignValue"].ValueChanged -= Group_FitChanged;
            Properties["VerticalContentAlignment"]["DesignValue"].ValueChanged -= Group_FitChanged;
            Background.Release();                   
            OpacityMask.Release();                  
            Background = null;
            OpacityMask = null;
            base.Release();
        }
        #endregion

        private void Group_FitChanged(object sender, ValueChangedEventArgs e)
        {
            UpdateFit();
        }

        private void Group_StretchChanged(object sender, ValueChangedEventArgs e)
        {
            // When stretching is switched on and no natural size is known yet,
            // take the layer's Width/Height (or the rendered size) as the natural size.
            if ((System.Windows.Media.Stretch)Properties["Stretch"]["DesignValue"].Value != System.Windows.Media.Stretch.None)
            {
                // Any value at or below 0.0001 counts as "no natural size yet", so 0 and tiny
                // leftovers are both replaced.
                if ((double)Properties["NaturalWidth"].Value <= 0.0001)
                {
                    double naturalWidth = (double)Properties["Width"]["DesignValue"].Value;
                    // A NaN Width is treated the same as a missing one.
                    if (double.IsNaN(naturalWidth) || naturalWidth <= 0.0001)
                    {
                        // When Model.Visual is null the fallback is 0, and NaturalWidth is then
                        // left unchanged.
                        naturalWidth = Model.Visual?.ActualWidth ?? 0;
                    }
                    if (naturalWidth > 0.0001)
                    {
                        // Setting NaturalWidth can itself raise Group_FitChanged, so UpdateFit may
                        // run more than once for a single Stretch change.
                        Properties["NaturalWidth"].Value = naturalWidth;
                    }
                }
                if ((double)Properties["NaturalHeight"].Value <= 0.0001)
                {
                    double naturalHeight = (double)Properties["Height"]["DesignValue"].Value;
                    if (double.IsNaN(naturalHeight) || naturalHeight <= 0.0001)
                    {
                        naturalHeight = Model.Visual?.ActualHeight ?? 0;
                    }
                    if (naturalHeight > 0.0001)
                    {
                        Properties["NaturalHeight"].Value = naturalHeight;
                    }
                }
            }
            // This runs in every case, including when Stretch was switched back to None.
            UpdateFit();
        }

        /// <summary>
        /// Recompute the content container dimensions, scale factors and
        /// offsets based on the group's Stretch and alignment settings.
        /// </summary>
        private void UpdateFit()
        {
            var stretch = (System.Windows.Media.Stretch)Properties["Stretch"]["DesignValue"].Value;
            double width = (double)Properties["Width"]["DesignValue"].Value;
            double height = (double)Properties["Height"]["DesignValue"].Value;
            double naturalWidth = (double)Properties["NaturalWidth"].Value;
            double naturalHeight = (double)Properties["NaturalHeight"].Value;

            // The natural sizes are tested as !(x > 0.0001) so that NaN also counts as unknown,
            // because every comparison with NaN is false.
            bool atNative = stretch == System.Windows.Media.Stretch.None ||
                            !(naturalWidth > 0.0001) ||
                            !(naturalHeight > 0.0001) ||
                            double.IsNaN(width) ||
                            double.IsNaN(height) ||
                            width <= 0.0001 ||
                            height <= 0.0001;

            if (atNative)
            {
                // Without stretching (or without a known natural size) the
                // content fills the layer unscaled and without offset.
                ContentWidth = width;
                ContentHeight = height;
                ContentScaleX = 1;
                ContentScaleY = 1;
                ContentOffsetX = 0;
                ContentOffsetY = 0;
                return;
            }

            // The content container keeps the natural size and is scaled to the layer size.
            ContentWidth = naturalWidth;
            ContentHeight = naturalHeight;

            // Example: a 200x100 layer with 100x100 natural content gives scaleX 2 and scaleY 1.
            // Uniform uses 1 for both, so 100 of the width is left over and Center gives an offset
            // of 50. UniformToFill uses 2, so the height leftover is 100 - 200 = -100 and Center
            // gives -50.
            double scaleX = width / naturalWidth;
            double scaleY = height / naturalHeight;
            double uniformScaleX = scaleX;
            double uniformScaleY = scaleY;
            // Fill, and any other value, keeps separate X and Y scales, which leaves no space
            // over.
            if (stretch == System.Windows.Media.Stretch.Uniform)
            {
                uniformScaleX = uniformScaleY = System.Math.Min(scaleX, scaleY);
            }
            else if (stretch == System.Windows.Media.Stretch.UniformToFill)
            {
                uniformScaleX = uniformScaleY = System.Math.Max(scaleX, scaleY);
            }

            ContentScaleX = uniformScaleX;
            ContentScaleY = uniformScaleY;

            // Any space left over by the scaled content is distributed according
            // to the content alignment.
            HorizontalAlignment hAlign =
                (HorizontalAlignment)Properties["HorizontalContentAlignment"]["DesignValue"].Value;
            VerticalAlignment vAlign =
                (VerticalAlignment)Properties["VerticalContentAlignment"]["DesignValue"].Value;

            // The leftover space is negative under UniformToFill, so the offset moves the
            // overflowing content to match the alignment.
            ContentOffsetX = Align(hAlign, width - naturalWidth * uniformScaleX);
            ContentOffsetY = Align(vAlign, height - naturalHeight * uniformScaleY);
        }

        /// <summary>
        /// Offset within the leftover space for the given alignment value.
        /// Left/Top is 0, Center and Stretch are half, Right/Bottom is all
        /// of the leftover space.
        /// </summary>
        private static double Align(HorizontalAlignment alignment, double space)
        {
            if (alignment == HorizontalAlignment.Center ||
                alignment == HorizontalAlignment.Stretch)
            {
                return space / 2;
            }
            else if (alignment == HorizontalAlignment.Right)
            {
                return space;
            }
            return 0;
        }

        private static double Align(VerticalAlignment alignment, double space)
        {
            if (alignment == VerticalAlignment.Center ||
                alignment == VerticalAlignment.Stretch)
            {
                return space / 2;
            }
            else if (alignment == VerticalAlignment.Bottom)
            {
                return space;
            }
            return 0;
        }
    }
}
