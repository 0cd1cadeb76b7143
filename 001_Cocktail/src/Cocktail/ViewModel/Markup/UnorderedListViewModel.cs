/*
 * Turns an unordered list element into a WPF List whose spacing scales with font size. FromMarkup
 * reads a bullet type and two numeric spacing attributes, then collects the list items through
 * ReadListItems. ToTextElement sets the marker style and binds the list's Padding and MarkerOffset
 * to its own FontSize through converters, and it zeroes each item's margin. Unknown or unparsable
 * attribute values keep the defaults: a disc marker, a marker offset of 1 and an indent of 2.
 */
namespace Cocktail.ViewModel.Markup
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Documents;
    using System.Xml;
    using System.Windows.Data;

    public class UnorderedListViewModel : BlockViewModel
    {
        private ObservableCollection<ListItemViewModel> _items;
        /// <summary>
        /// Used when no type attribute is given, or when its value is not one of the four
        /// recognised words.
        /// </summary>
        private TextMarkerStyle _type = TextMarkerStyle.Disc;
        /// <summary>
        /// Neither this nor _indent is a length. ToTextElement scales them by 0.5 and passes them
        /// as converter parameters on bindings to FontSize.
        /// </summary>
        private double _markerOffset = 1.0;
        private double _indent = 2.0;

        public UnorderedListViewModel()
        {
        }

        public ObservableCollection<ListItemViewModel> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public TextMarkerStyle Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public double MarkerOffset
        {
            get { return _markerOffset; }
            set
            {
                _markerOffset = value;
                OnPropertyChanged(nameof(MarkerOffset));
            }
        }

        public double Indent
        {
            get { return _indent; }
            set
            {
                _indent = value;
                OnPropertyChanged(nameof(Indent));
            }
        }

        public static UnorderedListViewModel FromMarkup(XmlReader reader, MarkupContext context)
        {
            var model = new UnorderedListViewModel();

            if (reader.HasAttributes)
            {
                var count = reader.AttributeCount;

                // Read MarkerStyle
                for (int i = 0; i < count; i++)
                {
                    reader.MoveToAttribute(i);

                    switch (reader.Name)
                    {
                        case "type":
                            try {
                            string type = reader.Value;

                            // Maps the markup word to a marker style: "minus" to Circle, "plus" to
                            // Disc, "asterisk" to Square and "period" to None. Any other word
                            // leaves Type unchanged.
                            switch (type)
                            {
                                case "minus":
                                    model.Type = TextMarkerStyle.Circle;
                                    break;

                                case "plus":
                                    model.Type = TextMarkerStyle.Disc;
                                    break;

                                case "asterisk":
                                    model.Type = TextMarkerStyle.Square;
                                    break;

                                case "period":
                                    model.Type = TextMarkerStyle.None;
                                    break;
                            }
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserEnumConvertError, ex);
                            }
                            break;
                        case "markeroffset":
                            try {
                            double number;
                            // TryParse does not throw: "1.5" sets 1.5, while unparsable text keeps
                            // the default of 1.0.
                            if (double.TryParse(reader.Value, out number))
                            {
                                model.MarkerOffset = number;
                            }
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserNumberConvertError, ex);
                            }
                            break;
                        case "indent":
                            try {
                            double number;
                            // Same rule as markeroffset: a parsed value replaces the default of
                            // 2.0, and anything else is ignored.
                            if (double.TryParse(reader.Value, out number))
                            {
                                model.Indent = number;
                            }
                            }
                            catch (System.Exception ex) {
                                        if(context.ReportErrors)
                                            Globals.Instance.Log.Error(Cocktail.ViewModel.Markup.MarkupStrings.ParserFail + context.Describe() + MarkupStrings.ParserNumberConvertError, ex);
                            }
                            break;
                    }
                }
            }

            // The list's children are read as list items after the attributes.
            model.Items = ReadListItems(reader, context);

            return model;
        }

        public override FrameworkContentElement ToTextElement()
        {
            // MarkerStyle is assigned once when the element is built, so later changes to Type do
            // not reach this List.
            var list = new List() { MarkerStyle = Type };

            // Dynamically calculate the left margin and marker offset based on font size.

            var padding = 0.5;

            // Calculate padding on left (to the right of marker)

            Binding paddingBinding = new Binding("FontSize")
            {
                Source = list,
                ConverterParameter = 1 + padding * (Indent + MarkerOffset),
                Converter = new FontHeightLeftPaddingConverter()
            };

            // With the defaults of Indent 2 and MarkerOffset 1, the parameter is 1 + 0.5 * (2 + 1)
            // = 2.5. The source is the list itself, so the padding is recomputed whenever the
            // list's FontSize changes, including inherited changes.
            list.SetBinding(List.PaddingProperty, paddingBinding);

            // Calculate marker offset

            Binding markerOffsetBinding = new Binding("FontSize")
            {
                Source = list,
                ConverterParameter = padding * MarkerOffset,
                Converter = new FontHeightMultiplierConverter()
            };

            // With the default MarkerOffset of 1, the parameter is 0.5 * 1 = 0.5, passed to
            // FontHeightMultiplierConverter together with the list's FontSize.
            list.SetBinding(List.MarkerOffsetProperty, markerOffsetBinding);

            foreach (var item in Items)
            {
                // Every item must convert to a ListItem; the cast is used without a null check.
                ListItem listItem = (ListItem)item.ToTextElement();
                // Clearing the item margin leaves the list's bound padding and marker offset as
                // the only horizontal spacing.
                listItem.Margin = new Thickness(0.0);
                list.ListItems.Add(listItem);
            }

            return list;
        }
    }
}
