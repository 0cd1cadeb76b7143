using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
    public class SuppressingComboBox : System.Windows.Controls.ComboBox
    {
        static SuppressingComboBox()
        {
            // Makes the control look for a style keyed to SuppressingComboBox instead of the
            // ComboBox one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SuppressingComboBox), new FrameworkPropertyMetadata(typeof(SuppressingComboBox)));
        }

        #region Private Data

        /// <summary>
        /// True only while OnItemsChanged runs.
        /// </summary>
        bool ignoreChanges;

        #endregion Private Data

        #region Overrides

        /// <summary>
        /// Prevent the OnSelectionChanged event from firing if the Items collection
        /// is being updated, because WPF mistakenly issues a selection changed event
        /// while this is happening.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!this.ignoreChanges)
            {
                base.OnSelectionChanged(e);
            }
        }

        /// <summary>
        /// Keep track of when the Items are being updated, so that the
        /// above can be prevent.
        /// </summary>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.ignoreChanges = true;
            // The finally block always resets the flag. If a throw left it set, every later
            // selection change would be dropped.
            try
            {
                base.OnItemsChanged(e);
            }
            finally
            {
                this.ignoreChanges = false;
            }
        }

        #endregion Overrides
    }
}
