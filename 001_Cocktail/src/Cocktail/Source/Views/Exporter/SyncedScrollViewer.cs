using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    /// <summary>
    /// Represents a custom scroll viewer that supports binding to its horizontal and vertical offsets.
    /// </summary>
    public sealed class SyncedScrollViewer : ScrollViewer
    {
        public SyncedScrollViewer()
        {
            // ScrollChanged also bubbles up from scroll viewers nested in the content.
            this.ScrollChanged += SyncedScrollViewer_ScrollChanged;
        }

        /// <summary>
        /// Called when the scroll viewer's horizontal or vertical scroll bars have moved.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SyncedScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The viewer updated is the one that raised the event, which may be a nested
            // SyncedScrollViewer rather than this one.
            SyncedScrollViewer vr = e.Source as SyncedScrollViewer;
            if (vr != null)
            {
                // update the latest h and v scroll.  This allows us to bind it to another SyncedScrollViewer.
                vr.HorizontalScroll = e.HorizontalOffset;
                vr.VerticalScroll = e.VerticalOffset;
            }
        }


        /// <summary>
        /// Gets or sets the horizontal scroll offset.
        /// </summary>
        public double HorizontalScroll
        {
            get { return (double)GetValue(HorizontalScrollProperty); }
            set { SetValue(HorizontalScrollProperty, value); }
        }
        /// <summary>
        /// Starts at 0, which matches an unscrolled viewer.
        /// </summary>
        public static readonly DependencyProperty HorizontalScrollProperty =
            DependencyProperty.Register("HorizontalScroll", typeof(double),
                typeof(SyncedScrollViewer),
                new PropertyMetadata((double)0, new PropertyChangedCallback(OnHorizontalScrollChanged)));

        private static void OnHorizontalScrollChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SyncedScrollViewer rs = sender as SyncedScrollViewer;
            if (rs != null && e.NewValue != e.OldValue)
            {
                double value = (double)e.NewValue;
                // A value bound from another viewer scrolls this one. ScrollViewer limits the
                // offset to its scrollable range.
                rs.ScrollToHorizontalOffset(value);
            }
        }
    

        /// <summary>
        /// Gets or sets the vertical scroll offset.
        /// </summary>
        public double VerticalScroll
        {
            get { return (double)GetValue(VerticalScrollProperty); }
            set { SetValue(VerticalScrollProperty, value); }
        }
        public static readonly DependencyProperty VerticalScrollProperty =
            DependencyProperty.Register("VerticalScroll", typeof(double),
                typeof(SyncedScrollViewer),
                new PropertyMetadata((double)0, new PropertyChangedCallback(OnVerticalScrollChanged)));

        private static void OnVerticalScrollChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SyncedScrollViewer rs = sender as SyncedScrollViewer;
            if (rs != null && e.NewValue != e.OldValue)
            {
                double value = (double)e.NewValue;
                rs.ScrollToVerticalOffset(value);
            }
        }


    }
}
