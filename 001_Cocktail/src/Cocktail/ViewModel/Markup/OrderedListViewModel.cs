/*
 * Represents a numbered list and its layout settings. FromMarkup reads the style, marker and
 * indent attributes, then hands the reader to ReadListItems for the li children. ToTextElement
 * creates a WPF List. The list's left padding and marker offset are bound to its own FontSize
 * through converters, so both spacings are recomputed when the font size changes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml;

namespace Cocktail.ViewModel.Markup {
    public class OrderedListViewModel : BlockViewModel {

        #region Public properties

        private ObservableCollection<ListItemViewModel> items;
        /// <summary>
        /// These defaults apply when the markup omits an attribute or gives one that cannot be
        /// used: decimal numbering, marker offset 1 and indent 2. ToTextElement scales the marker
        /// offset and indent before they reach the converters.
        /// </summary>
        private TextMarkerStyle type = TextMarkerStyle.Decimal;
        private double markerOffset = 1.0f;
        private double indent = 2.0f;
        #endregion
        #region Constructor

        public OrderedListViewModel() {
        }

        #endregion

        /// <summary>
        /// Collection of <see cref="ListItemViewModel"/> representing the list items contained in this Model.
        /// </summary>
        public ObservableCollection<ListItemViewModel> Items { get { return items; } set { items = value; OnPropertyChanged(nameof(Items)); } }

        /// <summary>
        /// Gets the marker style for new List's created by this ViewModel.
        /// </summary>
        public TextMarkerStyle Type { get { return type; } set { type = value; OnPropertyChanged(nameof(Type)); } }

        /// <summary>
        /// Gets the marker offset for new List's created by this ViewModel.
        /// </summary>
        public double MarkerOffset { get { return markerOffset; } set { markerOffset = value; OnPropertyChanged(nameof(MarkerOffset)); } }

        /// <summary>
        /// Gets the list indent for new List's created by this ViewModel.
        /// </summary>
        public double Indent { get { return indent; } set { indent = value; OnPropertyChanged(nameof(Indent)); } }

        #region Public static functions

        /// <summary>
        /// Unknown attribute names are ignored. The reader is left on the last attribute, and
        /// ReadListItems moves it back to the element.
        /// </summary>
        public static OrderedListViewModel FromMarkup(XmlReader reader, MarkupContext context) {

            OrderedListViewModel viewModel = new OrderedListViewModel();
            if (reader.HasAttributes) {
                for (int i = 0; i < reader.AttributeCount; i++) {
                    reader.MoveToAttribute(i);
                    switch(reader.Name) {
                        case "style":
                            try {
                                // 'lower-alpha' maps to a, b, c markers and 'upper-alpha' to A, B,
                                // C. Any other value, such as 'roman', falls back to decimal.
                                switch (reader.Value) {
                                    case "lower-alpha":
                                        viewModel.Type = TextMarkerStyle.LowerLatin;
                                        break;
                                    case "upper-alpha":
                                        viewModel.Type = TextMarkerStyle.UpperLatin;
                                        break;
                                    default:
                                        viewModel.Type = TextMarkerStyle.Decimal;
                                        break;
                                }
                            }
                            catch (Exception e) {
                                if (context.ReportErrors) {
                                    Globals.Instance.Log.Error("Unable to infer number style for the ordered list in " + context.Describe() + ". Decimal style will be used.", e);
                                }
                            }
                            break;
                        case "marker":

                            try {
                                // A value that does not parse, such as 'abc', keeps the default
                                // offset of 1 without a log entry.
                                if (double.TryParse(reader.Value, out double offset)) {
                                    viewModel.MarkerOffset = offset;
                                }
                            }
                            catch (Exception e) {
                                if (context.ReportErrors) {
                                    Globals.Instance.Log.Error("Unable to infer marker offset for the ordered list in " + context.Describe() + ". The default will be used.", e);
                                }
                            }

                            break;
                        case "indent":

                            try {
                                // Same rule as the marker: an indent that does not parse keeps 2,
                                // with no log entry.
                                if (double.TryParse(reader.Value, out double indent)) {
                                    viewModel.Indent = indent;
                                }
                            }
                            catch (Exception e) {
                                if (context.ReportErrors) {
                                     Globals.Instance.Log.Error("Unable to infer indent for the ordered list in " + context.Describe() + ". The default value will be used.", e);
                                }
                            }

                            break;
                    }
                }
            }

            viewModel.Items = ReadListItems(reader, context);

            return viewModel;
        }

        #endregion

        #region BlockViewModel implementation

        /// <summary>
        /// Builds a new List on each call. The padding and marker bindings read FontSize from the
        /// list itself.
        /// </summary>
        public override FrameworkContentElement ToTextElement() {

            List list = new List {
                MarkerStyle = Type
            };

            // Halves both attribute values before they are passed to the converters as parameters.
            double offsetAndPaddingMultiplier = 0.5;
            
            // Left padding parameter: with the defaults Indent 2 and MarkerOffset 1 it is 1.0 +
            // 0.5 * (2 + 1) = 2.5.
            Binding paddingBinding = new Binding("FontSize") { Source = list, ConverterParameter = 1.0 + offsetAndPaddingMultiplier * (Indent + MarkerOffset), Converter = new FontHeightLeftPaddingConverter() };
            list.SetBinding(Block.PaddingProperty, paddingBinding);
            // Marker offset parameter: 0.5 * MarkerOffset, which is 0.5 with the default offset of
            // 1.
            Binding markerOffsetBinding = new Binding("FontSize") { Source = list, ConverterParameter = offsetAndPaddingMultiplier * MarkerOffset, Converter = new FontHeightMultiplierConverter() };
            list.SetBinding(List.MarkerOffsetProperty, markerOffsetBinding);

            foreach (ListItemViewModel viewModel in Items) {
                ListItem listItem = (ListItem)viewModel.ToTextElement();
                // Clears each item's margin, so spacing comes only from the list padding and
                // marker offset bound above.
                listItem.Margin = new Thickness(0.0);
                list.ListItems.Add(listItem);
            }

            return list;
        }

        #endregion
    }
}
