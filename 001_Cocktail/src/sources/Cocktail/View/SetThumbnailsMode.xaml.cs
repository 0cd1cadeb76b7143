/*
 * Loads only the library items that the scrolled thumbnail grid shows. OnUpdateVisibleItems works
 * out which tile rows the ScrollViewer displays and passes that index range to
 * SetViewModel.LoadLibraryItems. It skips the call when the range matches the last one loaded. Any
 * change to the list's items sets forceUpdate_, so the next update reloads even when the range is
 * the same.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Cocktail.View
{
    /// <summary>
    /// Interaction logic for SetThumbnailsMode.xaml
    /// </summary>
    public partial class SetThumbnailsMode : UserControl
    {
        bool forceUpdate_ = false;
        /// <summary>
        /// Start and end of the last range passed to LoadLibraryItems, used to skip repeated loads.
        /// </summary>
        int visibleStartIdx_ = 0;
        int visibleEndIdx_ = 0;

        public SetThumbnailsMode()
        {
            this.InitializeComponent();

            (filteredSetLibrary_.Items as System.Collections.Specialized.INotifyCollectionChanged).CollectionChanged += (object source, System.Collections.Specialized.NotifyCollectionChangedEventArgs e
                ) =>
            {
                forceUpdate_ = true;
            };
        }

        public static readonly DependencyProperty ThumbnailZoomProperty =
          DependencyProperty.Register("ThumbnailZoom", typeof(double), typeof(SetThumbnailsMode),
            new PropertyMetadata(1.0));

        public double ThumbnailZoom
        {
            get { return (double)this.GetValue(ThumbnailZoomProperty); }
            set { this.SetValue(ThumbnailZoomProperty, value); }
        }


        private void OnUpdateVisibleItems(object sender, EventArgs e)
        {
            // Same tile size formulas as SetElementHeightConverter and SetElementWidthConverter,
            // so the row arithmetic matches the drawn tiles.
            double tileHeight = 128 * ThumbnailZoom + 64; // 64=TileHeightOffset
            double offset;
            double tileWidth = 128 * ThumbnailZoom + 12; // 12=TileWidthOffset

            // update screen
            Cocktail.ViewModel.SetViewModel setViewModel = this.DataContext as Cocktail.ViewModel.SetViewModel;
            if (setViewModel is not null)
            {
                // No range is computed while the view model is still loading items.
                if (setViewModel.LoadingItems)
                {
                    return;
                }

                ScrollViewer sv = Utility.VisualHelper.FirstVisualChild<ScrollViewer>(filteredSetLibrary_);

                if (sv is not null)
                {
                    offset = sv.VerticalOffset;
                    double height = sv.ViewportHeight;

                    int visibleTilesInOneRow = (int)(sv.ViewportWidth / tileWidth);
                    // At least one tile per row, so a viewport narrower than a tile still yields a
                    // range.
                    visibleTilesInOneRow = (visibleTilesInOneRow > 0) ? visibleTilesInOneRow : 1;

                    int firstVisibleItemIndex = (int)(offset / tileHeight);
                    // For example, width 300 at zoom 1.0 gives 2 tiles per row, and offset 400
                    // with height 500 gives rows 2 to 4 + 1 = 5, so items 4 to 10 are loaded. The
                    // + 1 covers a partly shown last row.
                    int lastVisibleItemIndex = (int)((offset + height) / tileHeight) + 1;

                    int startIdx = visibleTilesInOneRow * firstVisibleItemIndex;
                    int endIdx = visibleTilesInOneRow * lastVisibleItemIndex;

                    if ((!forceUpdate_) && (startIdx == visibleStartIdx_) && (endIdx == visibleEndIdx_))
                    {
                        return;
                    }

                    setViewModel.LoadLibraryItems(startIdx, endIdx);

                    forceUpdate_ = false;
                    visibleStartIdx_ = startIdx;
                    visibleEndIdx_ = endIdx;
                }
            }
        }
    }
}
