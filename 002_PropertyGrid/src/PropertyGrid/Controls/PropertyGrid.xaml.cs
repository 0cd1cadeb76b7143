/*
 * Displays a PropertyCollection as rows of a ListView whose GridView columns hold names and
 * editors. OnApplyTemplate hooks layout, key and mouse-wheel handlers onto the template parts and
 * installs the cell template selectors. After each layout pass, List_LayoutUpdated visits the
 * generated rows. A row with Dependencies gets, once per Property, delayed bindings of its
 * visibility or enabled state to other properties' values. Rows lacking metadata, an editor or a
 * display name are collapsed, and the last column is then stretched to fill the width. The
 * bookkeeping dictionary persists across these passes and is cleared whenever Properties is
 * replaced.
 */
using Velmetix.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Velmetix.Controls
{
    [TemplatePart(Name = "PART_List", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_ValueColumn", Type = typeof(GridViewColumn))]
    public class PropertyGrid : Control
    {
        public readonly static DependencyProperty PropertiesProperty;
        public readonly static DependencyProperty VerticalScrollBarVisibilityProperty;
        public readonly static DependencyProperty HorizontalScrollBarVisibilityProperty;
        public readonly static DependencyProperty HeaderVisibilityProperty;
        public readonly static DependencyProperty TotalWidthProperty;
        public readonly static DependencyProperty GridBrushProperty;
        public readonly static DependencyProperty PropertyNameWidthProperty;
        public readonly static DependencyProperty WrapPropertyNamesProperty;
        
        static PropertyGrid()
        {
            // Only Properties has a change callback. Replacing the collection clears
            // _dependencyPropHandled, so the new rows get their dependency bindings on the next
            // layout pass.
            PropertiesProperty = DependencyProperty.Register("Properties", typeof(PropertyCollection), typeof(PropertyGrid), new PropertyMetadata(null, OnPropertiesOrColumnWidthChanged));
            VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(PropertyGrid), new PropertyMetadata(ScrollBarVisibility.Visible));
            HorizontalScrollBarVisibilityProperty = DependencyProperty.Register("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(PropertyGrid), new PropertyMetadata(ScrollBarVisibility.Visible));
            HeaderVisibilityProperty = DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(PropertyGrid), new PropertyMetadata(Visibility.Visible));
            // Stays 0 until UpdateColumnWidths runs. It then holds the parent width less padding
            // and 15, measured before any column widths are subtracted.
            TotalWidthProperty = DependencyProperty.Register("TotalWidth", typeof(double), typeof(PropertyGrid), new PropertyMetadata(0.0));
            GridBrushProperty = DependencyProperty.Register("GridBrush", typeof(Brush), typeof(PropertyGrid), new PropertyMetadata(null));
            PropertyNameWidthProperty = DependencyProperty.Register("PropertyNameWidth", typeof(double), typeof(PropertyGrid), new PropertyMetadata(100.0));
            WrapPropertyNamesProperty = DependencyProperty.Register("WrapPropertyNames", typeof(bool), typeof(PropertyGrid), new PropertyMetadata(false));
            
            // Makes the control look up its default style by its own type. That style supplies the
            // template with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
        }

        /// <summary>
        /// Maps each Property seen in a layout pass to whether its dependency bindings have been
        /// scheduled. Entries are added as false on first sight and set to true once. They are
        /// removed only when Properties changes.
        /// </summary>
        private Dictionary<Property, bool> _dependencyPropHandled = new Dictionary<Property, bool>();
        /// <summary>
        /// Guards List_LayoutUpdated against being re-entered while it is still changing row
        /// visibility and column widths.
        /// </summary>
        private bool _updatingList = false;

        public PropertyGrid()
        {
            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // All three parts are used directly, so the template must contain each of them with
            // the stated type or OnApplyTemplate throws.
            GridViewColumn? valueColumn = GetTemplateChild("PART_ValueColumn") as GridViewColumn;
            ListView? listView = GetTemplateChild("PART_List") as ListView;
            listView.LayoutUpdated += List_LayoutUpdated;            
            listView.PreviewKeyDown += PropertyGrid_PreviewKeyDown;

            ScrollViewer? scrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;
            scrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            
            // Every value cell picks its template through PropertyTemplateSelector rather than a
            // fixed CellTemplate.
            valueColumn.CellTemplateSelector = new PropertyTemplateSelector();
            listView.Resources["ExtendedPropertyTemplateSelector"] = new ExtendedPropertyTemplateSelector(); // the rows' extended template (Generic.xaml)
        }

        /// <summary>
        /// The sender is the template's ScrollViewer. The wheel is redirected to the nearest
        /// ScrollViewer above the element under the pointer, or back to the outer one when that
        /// inner viewer cannot scroll vertically by lines.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer? parentScrollViewer = sender as ScrollViewer;

            if (parentScrollViewer != null)
            {
                DependencyObject source = e.OriginalSource as DependencyObject;

                if (source != null)
                {
                    //Scroll up or down with the mousewheel
                    ScrollViewer? sourceScrollViewer = FindScrollViewer(source);
                    if(sourceScrollViewer != null)
                    {
                        // An inner viewer whose vertical bar is disabled, or whose
                        // CanContentScroll is false, is skipped in favour of the outer viewer.
                        if (sourceScrollViewer.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled || !sourceScrollViewer.CanContentScroll)
                        {
                            sourceScrollViewer = parentScrollViewer;
                        }

                        // Each wheel event scrolls exactly one line, whatever the size of Delta. A
                        // positive Delta scrolls up.
                        if (e.Delta > 0)
                        {
                            sourceScrollViewer.LineUp();
                        }
                        else
                        {
                            sourceScrollViewer.LineDown();
                        }
                        // Marking the event handled stops the inner control's own wheel scrolling,
                        // so content moves only once.
                        e.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns o itself when it is a ScrollViewer, otherwise the closest visual ancestor that
        /// is one, or null if the root is reached.
        /// </summary>
        private static ScrollViewer? FindScrollViewer(DependencyObject o)
        {
            for (; o != null; o = TryGetVisualParent(o))
            {
                ScrollViewer sv = o as ScrollViewer;
                if (sv != null)
                    return sv;
            }

            return null;
        }

        //Try to get a visual parent without throwing exceptions
        private static DependencyObject? TryGetVisualParent(DependencyObject o)
        {
            // GetParent throws for objects that are neither Visual nor Visual3D, such as a Run
            // inside text. Returning null ends the walk, and the wheel event then stays unhandled.
            try
            {
                return VisualTreeHelper.GetParent(o);
            }
            catch
            {
                return null;
            }
        }

        private void List_LayoutUpdated(object sender, EventArgs e)
        {
            if (!_updatingList)
            {
                _updatingList = true;
                ListView? listView = GetTemplateChild("PART_List") as ListView;

                // Items are cast to Property, so the bound collection must contain only Property
                // objects.
                foreach(Property settingProp in listView.Items)
                {
                    // Rows whose containers are not generated yet, such as virtualized off-screen
                    // rows, return null. They are handled on a later layout pass once their
                    // container exists.
                    var lbi = listView.ItemContainerGenerator.ContainerFromItem(settingProp) as ListBoxItem;

                    if(lbi != null)
                    {
                        if (!_dependencyPropHandled.ContainsKey(settingProp))
                        {
                            _dependencyPropHandled.Add(settingProp, false);
                        }

                        // Bindings are scheduled only once per Property. Later passes for the same
                        // Property fall through to the else branch.
                        if (settingProp.Dependencies != null && settingProp.Dependencies.Count > 0 && !_dependencyPropHandled[settingProp])
                        {
                            _dependencyPropHandled[settingProp] = true;
                            // The work runs at Background priority and then waits 200 ms before
                            // binding. Until then the row keeps its current state. The captured
                            // lbi is the container from this pass.
                            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                            {
                                await Task.Delay(200);
                                SetupDependantProperty(lbi, settingProp, DependantAttribute.DependantType.Disable);
                                SetupDependantProperty(lbi, settingProp, DependantAttribute.DependantType.Hide);
                            }
                            ), DispatcherPriority.Background);

                        }
                        else if(settingProp.Metadata == null || string.IsNullOrEmpty(settingProp.Metadata.Editor) || string.IsNullOrEmpty(settingProp.Metadata.DisplayName))
                        {
                            // A row without metadata, editor or display name is collapsed on every
                            // pass. This includes rows whose dependency bindings were scheduled
                            // earlier.
                            lbi.Visibility = Visibility.Collapsed;
                        }
                    }                    
                }
                // Widths are recomputed on every non-reentrant pass, so the last column follows
                // resizes of the parent.
                UpdateColumnWidths(listView);
            }
             // The reset sits outside the if, so the guard only blocks calls that arrive while
             // this one is still running.
             _updatingList = false;
        }

        /// <summary>
        /// Binds the row's Visibility (for Hide) or IsEnabled (for Disable) to the Value of every
        /// sibling property named by a dependency of that type. The expected values are passed
        /// alongside as the converter parameter.
        /// </summary>
        private void SetupDependantProperty(ListBoxItem lbi, Property settingProp, DependantAttribute.DependantType type)
        {
            var dependencies = settingProp.Dependencies.Where(d => d.Type == type).ToList();
            if (dependencies.Count == 0)
            {
                return;
            }

            MultiBinding mb = new MultiBinding() { Mode = BindingMode.OneWay};
            var parameters = new List<object>();
            foreach (DependantAttribute attr in dependencies)
            {
                // Names not found in Properties are skipped together with their expected value.
                // This keeps bindings and parameters aligned index by index.
                Property? prop = Properties[attr.PropertyName];
                if (prop != null)
                {
                    mb.Bindings.Add(new Binding("Value") { Mode = BindingMode.OneWay, Source = prop });
                    parameters.Add(attr.Value);
                }
            }
            // When no named property exists, nothing is bound and the row's state is left as it
            // was.
            if (mb.Bindings.Count == 0)
            {
                return;
            }

            // For example, two dependencies on A with true and on B with 3 give bindings [A.Value,
            // B.Value] and parameters [true, 3].
            mb.ConverterParameter = parameters;

            // A row with both kinds of dependency gets two bindings, one from each call: Hide
            // through MultiValueVisibilityConverter and Disable through
            // MultiValueEqualityConverter.
            if(type == DependantAttribute.DependantType.Hide)
            {
                mb.Converter = new MultiValueVisibilityConverter();
                lbi.Visibility = Visibility.Collapsed;
                BindingOperations.SetBinding(lbi, ListBoxItem.VisibilityProperty, mb);
            }
            else
            {
                mb.Converter = new MultiValueEqualityConverter();
                lbi.IsEnabled = false;
                BindingOperations.SetBinding(lbi, ListBoxItem.IsEnabledProperty, mb);
            }
            
        }

        /// <summary>
        /// Hand-inserts '}' into the Property's TextValue when that character arrives through the
        /// Oem5 key.
        /// </summary>
        private void PropertyGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Bare modifier presses are ignored.
            if(e.Key == Key.LeftShift || e.Key == Key.RightShift || e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl || e.Key == Key.System)
            {
                return;
            }

            // The key is mapped through KeyConversion. Text is edited only when it yields '}' and
            // the source is a TextBox whose DataContext is a Property.
            if(e.Key == Key.Oem5)
            {
                char c = KeyConversion.GetCharFromKey(e.Key);
                if(c == '}')
                {
                    TextBox? tb = e.OriginalSource as TextBox;

                    if(tb != null)
                    {
                        Property? prop = tb.DataContext as Property;

                        if (prop != null)
                        {
                            int pos = tb.SelectionStart;

                            // With Insert toggled on and the caret before the end, the character
                            // at the caret is replaced: "ab" with the caret at 1 becomes "a}".
                            // Otherwise it is inserted, giving "a}b". In both cases the caret
                            // moves one place right.
                            if (Keyboard.IsKeyToggled(Key.Insert) && pos < prop.TextValue.Length)
                            {
                                prop.TextValue = prop.TextValue.Remove(pos, 1);
                                prop.TextValue = prop.TextValue.Insert(pos, c.ToString());
                                tb.SelectionStart = pos + 1;
                            }
                            else
                            {
                                prop.TextValue = prop.TextValue.Insert(pos, c.ToString());    
                                tb.SelectionStart = pos + 1;
                            }

                        }
                    }
                }
            }
            // Left unhandled so the event keeps routing to the TextBox.
            e.Handled = false;
        }

        /// <summary>
        /// Stretches the last GridView column to fill the parent's width and publishes that width
        /// as TotalWidth. Nothing changes when the ListView has no parent FrameworkElement.
        /// </summary>
        private void UpdateColumnWidths(ListView listView)
        {
            GridView? gridView = listView.View as GridView;
            var listViewParent = VisualTreeHelper.GetParent(listView) as FrameworkElement;
            double adjustedWidth = 0;
            if (listViewParent != null)
            {
                adjustedWidth = 0;

                if (listViewParent is Control control)
                {
                    adjustedWidth = control.Padding.Left + control.Padding.Right;
                }
                // A fixed 15 is reserved in addition to the padding.
                adjustedWidth += 15;


                double totalWidth = listViewParent.ActualWidth -
                    adjustedWidth;

                double total = totalWidth;
                // Every column but the last is subtracted. Example: a parent 400 wide with padding
                // 5 and 5 leaves 375; a 100-wide first column then leaves 275 for the last column,
                // and TotalWidth becomes 375.
                int lim = gridView.Columns.Count - 1;
                for (int i = 0; i < lim; i++)
                {
                    totalWidth -= gridView.Columns[i].ActualWidth;
                }

                // When the other columns already exceed the space, the last column keeps its
                // current width.
                if (totalWidth >= 0)
                    gridView.Columns[gridView.Columns.Count - 1].Width = totalWidth;

                TotalWidth = total;
            }
        }

        public PropertyCollection? Properties
        {
            get => (PropertyCollection?)GetValue(PropertiesProperty);
            set => SetValue(PropertiesProperty, value);
        }

        /// <summary>
        /// Clearing the dictionary drops the entries for the old rows, so Property objects of the
        /// new collection start unhandled.
        /// </summary>
        static void OnPropertiesOrColumnWidthChanged(System.Windows.DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGrid? grid = d as PropertyGrid;
            if (grid != null)
            {
                grid._dependencyPropHandled.Clear();
            }
        }
        
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }
        public ScrollBarVisibility HorizontalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
            set => SetValue(HorizontalScrollBarVisibilityProperty, value);
        }
        public Visibility HeaderVisibility
        {
            get => (Visibility)GetValue(HeaderVisibilityProperty);
            set => SetValue(HeaderVisibilityProperty, value);
        }
        public double TotalWidth
        {
            get => (double)GetValue(TotalWidthProperty);
            // Only code in this assembly can set it; UpdateColumnWidths writes it after each
            // layout pass.
            internal set => SetValue(TotalWidthProperty, value);
        }
        public Brush GridBrush
        {
            get => (Brush)GetValue(GridBrushProperty);
            set => SetValue(GridBrushProperty, value);
        }
        public double PropertyNameWidth
        {
            get => (double)GetValue(PropertyNameWidthProperty);
            set => SetValue(PropertyNameWidthProperty, value);
        }
        public bool WrapPropertyNames
        {
            get => (bool)GetValue(WrapPropertyNamesProperty);
            set => SetValue(WrapPropertyNamesProperty, value);
        }
    }
}
