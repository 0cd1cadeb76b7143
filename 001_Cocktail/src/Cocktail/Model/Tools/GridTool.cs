/*
 * Holds the settings of a grid drawing tool: a position and size marked read-only, and a column
 * count. Columns is checked through RangedIntProperty with a lower bound of 1 and the default
 * upper bound of Int32.MaxValue.
 */
using System;
using Velmetix.Core;

namespace Cocktail.Model.Tools
{
    public class GridTool : ModelBase
    {
        /// <summary>
        /// Geometry starts at zero and columns at one, the smallest count the validator accepts.
        /// </summary>
        double topValue = (double)0;
        double leftValue = (double)0;
        double widthValue = (double)0;
        double heightValue = (double)0;
        int columnsValue = 1;

        [UnitProperty("Top", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public Double Top
        {
            get
            {
                return topValue;
            }
            set
            {
                topValue = value;
            }
        }

        [UnitProperty("Left", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public Double Left
        {
            get
            {
                return leftValue;
            }
            set
            {
                leftValue = value;
            }
        }

        [UnitProperty("Width", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public Double Width
        {
            get
            {
                return widthValue;
            }
            set
            {
                widthValue = value;
            }
        }

        [UnitProperty("Height", Editor = "ToolbarUnitTemplate", ReadOnly = true)]
        public Double Height
        {
            get
            {
                return heightValue;
            }
            set
            {
                heightValue = value;
            }
        }

        /// <summary>
        /// Validation with Min = 1 rejects 0 or "-2" and accepts "5". The setter stores any value,
        /// so the bound holds only where the attribute's Validate is applied.
        /// </summary>
        [RangedIntProperty("Columns", Min = 1)]
        public Int32 Columns
        {
            get
            {
                return columnsValue;
            }
            set
            {
                columnsValue = value;
            }
        }

    }
}
