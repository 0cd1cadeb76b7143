using System;
using Velmetix.Core;

namespace Cocktail.Model.Layers
{
    /// <summary>
    /// A group layer that lays its child layers out in a grid of the given number of columns.
    /// </summary>
    [Serializable]
    [Identifier("Name", Type = "Grid", Default = "Grid *")]
    public class GridLayer : GroupLayer
    {
        [DataLinkRangedIntProperty("Columns", Min = 1)]
        public DataLink<int> Columns { get; set; } = 1;
    }
}
