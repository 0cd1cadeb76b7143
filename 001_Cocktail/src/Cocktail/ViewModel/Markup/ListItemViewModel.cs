/*
 * Represents one li entry of a list. FromMarkup gathers the entry's content as blocks through
 * ReadBlocks, so loose text inside the item ends up in paragraphs. ToTextElement builds a WPF
 * ListItem from those blocks in order.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using Cocktail.Model.Data;

namespace Cocktail.ViewModel.Markup {

    public class ListItemViewModel : MarkupParser, IListContainerViewModel {

        #region Public properties

        private ObservableCollection<BlockViewModel> blocks;
        #endregion
        #region Constructor

        public ListItemViewModel() {
        }

        #endregion
        #region Public static functions

        public static ListItemViewModel FromMarkup(XmlReader reader, MarkupContext context) {
            return new ListItemViewModel() {
                Blocks = ReadBlocks(reader, context)
            };
        }

        #endregion

        /// <summary>
        /// Collection of <see cref="BlockViewModel"/> representing the block data contained in this Model.
        /// </summary>
        public ObservableCollection<BlockViewModel> Blocks { get { return blocks; } set { blocks = value; OnPropertyChanged(nameof(Blocks)); } }


        #region Public functions

        /// <summary>
        /// Each child is cast to Block and added as returned. The containing ordered list then
        /// resets the item's margin to zero.
        /// </summary>
        public override FrameworkContentElement ToTextElement() {
            ListItem listItem = new ListItem();
            foreach (BlockViewModel blockViewModel in Blocks) {
                Block block = (Block)blockViewModel.ToTextElement();
                listItem.Blocks.Add(block);
            }

            return listItem;
        }

        #endregion
    }
}
