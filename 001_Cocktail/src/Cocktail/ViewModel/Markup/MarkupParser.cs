/*
 * Serves as the base for every markup node and holds the recursive XML reading that builds the
 * tree. ParseNode dispatches on the current node to the matching FromMarkup. Each FromMarkup
 * consumes its own children through ReadBlocks, ReadInlines or ReadListItems. Each of those loops
 * stops on the element's end tag, so the reader is handed back ready for the parent's next Read.
 * Read errors are caught per container and logged, and the partial collection is kept. Rendering
 * happens afterwards through ToTextElement.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using Velmetix.Core;
using Cocktail.Model.Data;

namespace Cocktail.ViewModel.Markup {

    public abstract class MarkupParser : Base {

        #region Public methods

        /// <summary>
        /// Creates the matching WPF flow element. Icon nodes may return null, and paragraph and
        /// italic containers skip such results.
        /// </summary>
        public abstract FrameworkContentElement ToTextElement();

        #endregion

        #region Protected functions

        /// <summary>
        /// Reads a block container's children until its end tag, wrapping loose inline content in
        /// implicit paragraphs. For 'Hi&lt;p&gt;A&lt;/p&gt;there' the result is a paragraph with
        /// 'Hi', the p paragraph, then a new paragraph with 'there'.
        /// </summary>
        protected static ObservableCollection<BlockViewModel> ReadBlocks(XmlReader reader, MarkupContext context) {
            ObservableCollection<BlockViewModel> blocks = new ObservableCollection<BlockViewModel>();
            if (reader.IsEmptyElement) {
                return blocks;
            }
            try {
                // The implicit paragraph currently collecting inlines, or null when none is open.
                IBlockContainerViewModel? textBlock = null;
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.EndElement) {
                        return blocks;
                    }
                    MarkupParser? node = ParseNode(reader, context);
                    if (node is InlineViewModel inline) {
                        if (textBlock == null) {
                            // Whitespace and breaks are dropped until real content opens a
                            // paragraph. The node type is still Whitespace here because creating a
                            // run does not move the reader.
                            if (reader.NodeType == XmlNodeType.Whitespace || inline is LineBreakViewModel) {
                                continue;
                            }
                            textBlock = new ParagraphViewModel();
                            blocks.Add((ParagraphViewModel) textBlock);
                        }
                        textBlock.Inlines.Add(inline);
                        continue;
                    }
                    if (node is BlockViewModel) {
                        // A block closes the open paragraph, so any following inlines start a new
                        // one.
                        textBlock = null;
                        blocks.Add((BlockViewModel) node);
                    }
                }
            }
            catch (Exception e) {
                // On failure the blocks read so far are returned.
                if (context.ReportErrors) {
                    Globals.Instance.Log.Error("Error reading blocks from " + context.Describe() + ".", e);
                }
            }
            return blocks;
        }

        /// <summary>
        /// Reads an inline container's children until its end tag, keeping only inline nodes.
        /// </summary>
        protected static ObservableCollection<InlineViewModel> ReadInlines(XmlReader reader, MarkupContext context) {
            ObservableCollection<InlineViewModel> inlines = new ObservableCollection<InlineViewModel>();
            if (reader.IsEmptyElement) {
                return inlines;
            }
            try {
                while (reader.Read()) {
                    if (reader.NodeType == XmlNodeType.EndElement) {
                        return inlines;
                    }
                    if (ParseNode(reader, context) is InlineViewModel inline) {
                        inlines.Add(inline);
                    }
                    else {
                        // Comments, unknown elements and block elements such as p or orderedList
                        // end up here. This warning is written even when ReportErrors is false.
                        Globals.Instance.Log.Warning("Inline element '" + reader.Name + "' in data source " + context.Describe() + " is invalid and will be ignored.");
                    }
                }
            }
            catch (Exception e) {
                if (context.ReportErrors) {
                    Globals.Instance.Log.Error("Error reading inlines from " + context.Describe() + ".", e);
                }
            }
            return inlines;
        }

        /// <summary>
        /// Reads the li children of a list element. Text and whitespace between items match no case
        /// in the switch and are ignored.
        /// </summary>
        protected static ObservableCollection<ListItemViewModel> ReadListItems(XmlReader reader, MarkupContext context) {
            ObservableCollection<ListItemViewModel> items = new ObservableCollection<ListItemViewModel>();
            // The caller may still be on an attribute, where IsEmptyElement is false, so the
            // reader first returns to the element.
            _ = reader.MoveToElement();
            if (reader.IsEmptyElement) {
                return items;
            }
            try {
                while (reader.Read()) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            if (reader.Name == "li") {
                                items.Add(ListItemViewModel.FromMarkup(reader, context));
                            }
                            else {
                                Globals.Instance.Log.Error("Element '" + reader.Name + "' not expected within orderedList element in data source " + context.Describe() + ".");
                                // Skips the unexpected element and its content. This error is
                                // logged even when ReportErrors is false.
                                reader.ReadSubtree().Close();
                            }
                            break;
                        case XmlNodeType.EndElement:
                            return items;
                    }
                }
            }
            catch (Exception e) {
                if (context.ReportErrors) {
                    Globals.Instance.Log.Error("Error reading list items from " + context.Describe() + ".", e);
                }
            }
            return items;
        }

        /// <summary>
        /// Maps the current node to a view model. Element handlers consume the whole element, while
        /// text nodes are read in place without moving the reader. Returns null for unknown
        /// elements and for other node kinds such as comments.
        /// </summary>
        protected static MarkupParser? ParseNode(XmlReader reader, MarkupContext context) {
            switch (reader.NodeType) {
                // Start of element
                case XmlNodeType.Element:
                    switch (reader.Name) {
                        case "b": return BoldViewModel.FromMarkup(reader, context);
                        case "break": return LineBreakViewModel.FromMarkup(reader, context);
                        case "data": return DataViewModel.FromMarkup(reader, context);
                        case "i": return ItalicViewModel.FromMarkup(reader, context);
                        case "img": return IconViewModel.FromMarkup(reader, context);
                        case "italic": return ItalicViewModel.FromMarkup(reader, context);
                        case "orderedList": return OrderedListViewModel.FromMarkup(reader, context);
                        case "p": return ParagraphViewModel.FromMarkup(reader, context);
                        case "s": return StrikethroughViewModel.FromMarkup(reader, context);
                        case "section": return SectionViewModel.FromMarkup(reader, context);
                        case "span": return SpanViewModel.FromMarkup(reader, context);
                        case "table": return TableViewModel.FromMarkup(reader, context);
                        case "u": return UnderlineViewModel.FromMarkup(reader, context);
                        case "ul": return UnorderedListViewModel.FromMarkup(reader, context);
                    }
                    // Unknown elements below the root are skipped whole. At depth 0 the reader
                    // stays on the element.
                    if (reader.Depth > 0) {
                        reader.ReadSubtree().Close();
                    }
                    return null;
                // Text
                case XmlNodeType.Text:
                case XmlNodeType.Whitespace:
                    return RunViewModel.FromMarkup(reader, context);
                // Leading whitespace
                case XmlNodeType.SignificantWhitespace:
                    // Significant whitespace becomes a run only when it starts with a line feed. A
                    // line feed followed by spaces is kept; a value of only spaces is dropped.
                    if (reader.Value.StartsWith("\n")) {
                        return RunViewModel.FromMarkup(reader, context);
                    }
                    return null;

            }
            return null;
        }

        #endregion

    }

}
