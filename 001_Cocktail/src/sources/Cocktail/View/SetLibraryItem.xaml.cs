/*
 * Code-behind for a library item control that only runs its XAML initialization and exposes a
 * ThumbnailZoom dependency property with a default of 1.0.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cocktail.View
{
    /// <summary>
    /// Interaction logic for SetLibraryItem.xaml
    /// </summary>
    public partial class SetLibraryItem : UserControl
    {
        public SetLibraryItem()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered on SetLibraryItem, so it is separate from the same-named properties on the
        /// other set controls.
        /// </summary>
        public static readonly DependencyProperty ThumbnailZoomProperty =
          DependencyProperty.Register("ThumbnailZoom", typeof(double), typeof(SetLibraryItem),
            new PropertyMetadata(1.0));

        public double ThumbnailZoom
        {
            get { return (double)this.GetValue(ThumbnailZoomProperty); }
            set { this.SetValue(ThumbnailZoomProperty, value); }
        }

    }
}
