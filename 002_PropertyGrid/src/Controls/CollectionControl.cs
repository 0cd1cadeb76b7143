/*
 * Opens a modal editor for a collection-valued property from a single template button. On each
 * click it reads the Property in DataContext, passes the item types from its
 * CollectionPropertyAttribute metadata to the dialog's details control, and then makes the
 * property's value the dialog's DataContext.
 */
using Velmetix.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Velmetix.Controls
{
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class CollectionControl : Control
    {
        static CollectionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CollectionControl), new FrameworkPropertyMetadata(typeof(CollectionControl)));
        }

        public CollectionControl()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get main button.
            var button = GetTemplateChild(S.COLLECTION_CONTROL_BUTTON_PART) as Button;
            button.Click += CollectionControl_Button_Click;
        }

        private void CollectionControl_Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting Owner keeps the dialog above the main window while it is open.
            var collectionDetails = new CollectionDetailsDialog { Owner = Application.Current.MainWindow };

            var property = DataContext as Property;
            var attr = property.Metadata as CollectionPropertyAttribute;
            // Item types are set before DataContext, so they are in place before the dialog hands
            // an IList value to its details control.
            collectionDetails.DetailsControl.ItemTypes = attr.ItemTypes;


            collectionDetails.DataContext = property.Value;
            collectionDetails.ShowDialog();
        }
    }
}
