/*
 * Represents a section element that groups other blocks. FromMarkup reads its content through
 * ReadBlocks, so loose text is wrapped in paragraphs. ToTextElement builds a WPF Section holding
 * the rendered blocks in order.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;

namespace Cocktail.ViewModel.Markup {

    public class SectionViewModel : BlockViewModel, IListContainerViewModel {

        #region Public properties

        private ObservableCollection<BlockViewModel> blocks;
        #endregion
        #region Constructor

        public SectionViewModel() {
        }

        #endregion

        /// <summary>
        /// Collection of <see cref="BlockViewModel"/> representing the block data contained in this Model.
        /// </summary>
        public ObservableCollection<BlockViewModel> Blocks { get { return blocks; } set { blocks = value; OnPropertyChanged(nameof(Blocks)); } }

        #region Public static functions

        /// <summary>
        /// Consumes the element up to its end tag and leaves the reader there for the parent's next
        /// Read.
        /// </summary>
        public static SectionViewModel FromMarkup(XmlReader reader, MarkupContext context) {
            return new SectionViewModel() {
                Blocks = ReadBlocks(reader, context)
            };
        }

        #endregion

        #region BlockViewModel Implementation

        public override FrameworkContentElement ToTextElement() {
            Section section = new Section();
            foreach (BlockViewModel blockViewModel in Blocks) {
                // Each child is expected to render as a Block and is added as returned.
                Block block = (Block)blockViewModel.ToTextElement();
                section.Blocks.Add(block);
            }

            return section;
        }

        #endregion
    }
}
