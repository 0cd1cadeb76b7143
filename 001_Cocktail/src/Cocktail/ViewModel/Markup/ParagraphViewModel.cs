/*
 * Represents a paragraph with optional first-line indent and margin attributes. It is created in
 * two ways: from an explicit p element by FromMarkup, or empty by ReadBlocks to collect loose
 * inline content. ToTextElement maps the settings onto a WPF Paragraph and appends the rendered
 * children.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using Cocktail.Model.Data;

namespace Cocktail.ViewModel.Markup {

    public class ParagraphViewModel : BlockViewModel, IBlockContainerViewModel {

        #region Public properties

        private double indent;
        private Thickness margin;
        /// <summary>
        /// Starts as an empty collection because ReadBlocks adds to Inlines directly on a newly
        /// constructed paragraph.
        /// </summary>
        private ObservableCollection<InlineViewModel> inlines = new ObservableCollection<InlineViewModel>();
        #endregion
        #region Constructor

        public ParagraphViewModel() {
        }

        #endregion

        public ObservableCollection<InlineViewModel> Inlines { get { return inlines; } set { inlines = value; OnPropertyChanged(nameof(Inlines)); } }

        /// <summary>
        /// Rendered as TextIndent, which shifts only the first line.
        /// </summary>
        public double Indent { get { return indent; } set { indent = value; OnPropertyChanged(nameof(Indent)); } }

        /// <summary>
        /// Rendered as the WPF Paragraph's Padding, not its Margin.
        /// </summary>
        public Thickness Margin { get { return margin; } set { margin = value; OnPropertyChanged(nameof(Margin)); } }


        #region Public static functions

        public static ParagraphViewModel FromMarkup(XmlReader reader, MarkupContext context) {

            ParagraphViewModel paragraph = new ParagraphViewModel();
            if (reader.HasAttributes) {
                for (int i = 0; i < reader.AttributeCount; i++) {
                    reader.MoveToAttribute(i);
                    switch (reader.Name) {
                        case "indent":

                            try {
                                // An indent that does not parse keeps 0, with no log entry.
                                if (double.TryParse(reader.Value, out double indent)) {
                                    paragraph.Indent = indent;
                                }
                            }
                            catch (Exception e) {
                                if (context.ReportErrors) {
                                    Globals.Instance.Log.Error("Unable to infer indent for the paragraph in " + context.Describe() + ". The default will be used.", e);
                                }
                            }

                            break;
                        case "margin":
                            try {
                                string? value = reader.Value;
                                if (value != null) {
                                    // Parsed with ThicknessConverter. '4' sets all sides; '4,2'
                                    // sets left and right to 4 and top and bottom to 2; four
                                    // values set left, top, right and bottom. Text that cannot be
                                    // parsed throws and is logged below.
                                    Thickness thickness = (Thickness) new ThicknessConverter().ConvertFromString(value);
                                    paragraph.Margin = thickness;
                                }
                            }
                            catch (Exception e) {
                                if (context.ReportErrors) {
                                    Globals.Instance.Log.Error("Unable to infer margin for the paragraph in " + context.Describe() + ". The default value will be used.", e);
                                }
                            }

                            break;
                    }
                }
                // Moves back to the element so that ReadInlines tests IsEmptyElement on the
                // element rather than on an attribute.
                _ = reader.MoveToElement();
            }

            paragraph.Inlines = ReadInlines(reader, context);

            return paragraph;
        }

        #endregion

        #region BlockViewModel implementation

        public override FrameworkContentElement ToTextElement() {

            Paragraph paragraph = new Paragraph {
                TextIndent = indent,
                Padding = margin
            };
            foreach (InlineViewModel inlineViewModel in Inlines) {

                // Null results, such as an image that could not be read, are skipped.
                Inline inline = (Inline)inlineViewModel.ToTextElement();
                if (inline != null) {
                    paragraph.Inlines.Add(inline);
                }
            }
            return paragraph;
        }

        #endregion
    }
}
