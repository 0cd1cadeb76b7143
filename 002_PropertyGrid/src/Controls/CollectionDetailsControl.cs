/*
 * Edits a model list in place, with list box indices applied directly to the list. Each assignment
 * of ItemsCollection, including null, rebuilds CollectionViewModels as a new SyncedCollection with
 * one ViewModelBase per model. The add, remove, move-up and move-down buttons change
 * ItemsCollection itself. Remove and move use the template list box's SelectedIndex as the list
 * position, so the list box must show items in the same order as ItemsCollection.
 */
using Velmetix.Core;
using Velmetix.Core.Undo;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using static Velmetix.S_REFLECTION;

namespace Velmetix.Controls
{
    [TemplatePart(Name = "PART_ItemsList", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_TypesComboBox", Type = typeof(ComboBox))]
    [TemplatePart(Name = "PART_PropertyGrid", Type = typeof(PropertyGrid))]
    [TemplatePart(Name = "PART_AddButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_RemoveButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MoveUpButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MoveDownButton", Type = typeof(Button))]
    public partial class CollectionDetailsControl : Control
    {
        /// <summary>
        /// Types the add button can create; null by default.
        /// </summary>
        public static readonly DependencyProperty ItemTypesProperty = DependencyProperty.Register("ItemTypes", typeof(Type[]), typeof(CollectionDetailsControl), new PropertyMetadata(null));
        /// <summary>
        /// The change callback rebuilds CollectionViewModels whenever a different list is assigned.
        /// </summary>
        public static readonly DependencyProperty ItemsCollectionProperty = DependencyProperty.Register("ItemsCollection", typeof(IList), typeof(CollectionDetailsControl), new PropertyMetadata(null, SetCollectionViewModels));
        public static readonly DependencyProperty CollectionViewModelsProperty = DependencyProperty.Register("CollectionViewModels", typeof(SyncedCollection<ViewModelBase>), typeof(CollectionDetailsControl), new PropertyMetadata(null));

        static CollectionDetailsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CollectionDetailsControl), new FrameworkPropertyMetadata(typeof(CollectionDetailsControl)));
        }

        public CollectionDetailsControl()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get main list.
            var listBox = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_ITEMS_LIST_PART) as ListBox;
            var grid = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_PROPERTY_GRID_PART) as PropertyGrid;

            // Get add, remove buttons.
            var addButton = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_ADD_BUTTON_PART) as Button;
            var removeButton = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_REMOVE_BUTTON_PART) as Button;
            var moveUpButton = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_MOVE_UP_BUTTON_PART) as Button;
            var moveDownButton = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_MOVE_DOWN_BUTTON_PART) as Button;

            // Click handlers look up the list box and combo box again on every click instead of
            // keeping these locals.
            addButton.Click += CollectionDetailsControl_AddButton_Click;
            removeButton.Click += CollectionDetailsControl_RemoveButton_Click;
            moveUpButton.Click += CollectionDetailsControl_MoveUpButton_Click;
            moveDownButton.Click += CollectionDetailsControl_MoveDownButton_Click;
        }

        public Type[] ItemTypes { get => (Type[])GetValue(ItemTypesProperty); set => SetValue(ItemTypesProperty, value); }
        /// <summary>
        /// The model collection that is currently assigned to the control.
        /// </summary>
        public IList ItemsCollection { get => (IList)GetValue(ItemsCollectionProperty); set => SetValue(ItemsCollectionProperty, value); }
        /// <summary>
        /// The <see cref="ViewModelBase"/>s representing the items of <see cref="ItemsCollection"/>.
        /// </summary>
        public SyncedCollection<ViewModelBase> CollectionViewModels { get => (SyncedCollection<ViewModelBase>)GetValue(CollectionViewModelsProperty); set => SetValue(CollectionViewModelsProperty, value); }

        /// <summary>
        /// Replaces the previous wrapper collection instead of updating it, and gives it its own
        /// UndoContext built with null.
        /// </summary>
        private static void SetCollectionViewModels(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CollectionDetailsControl control)
            {
                control.CollectionViewModels = new SyncedCollection<ViewModelBase>(control.ItemsCollection, new UndoContext(null), CreateViewModel);
            }
        }

        /// <summary>
        /// Each model gets its own wrapper with a separate UndoContext, so no undo history is
        /// shared between items.
        /// </summary>
        private static ViewModelBase CreateViewModel(object model)
        {
            return new ViewModelBase(model, new UndoContext(null));
        }

        #region Events

        private void CollectionDetailsControl_AddButton_Click(object sender, RoutedEventArgs e)
        {
            var typesComboBox = GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_TYPES_COMBO_BOX_PART) as ComboBox;
            // Prefers the combo box selection when it is a Type, then the first entry of
            // ItemTypes, else null; for example, with ItemTypes {A, B} and nothing selected, an A
            // is created.
            var type = typesComboBox?.SelectedItem as Type ?? ItemTypes?.FirstOrDefault();
            var item = CreateInstance(type);

            // Nothing is added when there is no list or no instance was produced for the type.
            if (ItemsCollection != null && item != null)
            {
                ItemsCollection.Add(item);
            }
        }

        private void CollectionDetailsControl_RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var listBox = (GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_ITEMS_LIST_PART) as ListBox);
            // SelectedIndex is -1 when nothing is selected, which the guard below rejects.
            var selected = listBox.SelectedIndex;

            if (ItemsCollection != null && selected >= 0)
            {
                // Remove item.
                ItemsCollection.RemoveAt(selected);
            }
        }

        private void CollectionDetailsControl_MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            var listBox = (GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_ITEMS_LIST_PART) as ListBox);
            var selected = listBox.SelectedIndex;

            // Index 0 cannot move up. For selected 2, the item is removed at 2, inserted at 1, and
            // index 1 is reselected.
            if (ItemsCollection != null && selected > 0)
            {
                var item = ItemsCollection[selected];
                ItemsCollection.RemoveAt(selected);
                ItemsCollection.Insert(selected - 1, item);
                // Reselecting the moved item lets repeated clicks keep moving the same item.
                listBox.SelectedIndex = selected - 1;
            }
        }

        private void CollectionDetailsControl_MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            var listBox = (GetTemplateChild(S.COLLECTION_DETAILS_CONTROL_ITEMS_LIST_PART) as ListBox);
            var selected = listBox.SelectedIndex;

            // The last item cannot move down: with Count 4, index 3 fails 3 < 3. For index 1, the
            // item is removed, the list shrinks to 3, and the item is inserted at 2, which is
            // always within the shrunken list.
            if (ItemsCollection != null && selected >= 0 && selected < ItemsCollection.Count - 1)
            {
                var item = ItemsCollection[selected];
                ItemsCollection.RemoveAt(selected);
                ItemsCollection.Insert(selected + 1, item);
                listBox.SelectedIndex = selected + 1;
            }
        }
        #endregion Events
    }
}
