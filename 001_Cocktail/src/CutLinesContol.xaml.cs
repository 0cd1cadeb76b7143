/*
 * Code-behind for the cut lines user control; it only loads its XAML-defined content.
 */
using System.Windows.Controls;
using Cocktail.Model;
using Cocktail.Model.Plot;

namespace Cocktail.View
{
    /// <summary>
    /// CutLinesContol.xaml の相互作用ロジック
    /// </summary>
    public partial class CutLinesContol : UserControl
    {
        public CutLinesContol()
        {
            InitializeComponent();
        }
    }
}
