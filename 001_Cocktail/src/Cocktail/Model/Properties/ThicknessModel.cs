/*
 * Plain model of four side distances (left, top, right, bottom) that converts implicitly to and
 * from WPF's Thickness, so it can be used wherever a Thickness is expected.
 */
using Velmetix.Core;
using System.Windows;

namespace Cocktail.Model.Properties
{
    public class ThicknessModel : ModelBase
    {
        double left;
        double top;
        double right;
        double bottom;

        [UnitProperty("Left")]
        public double Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }

        [UnitProperty("Top")]
        public double Top
        {
            get
            {
                return top;
            }
            set
            {
                top = value;
            }
        }

        [UnitProperty("Right")]
        public double Right
        {
            get
            {
                return right;
            }
            set
            {
                right = value;
            }
        }

        [UnitProperty("Bottom")]
        public double Bottom
        {
            get
            {
                return bottom;
            }
            set
            {
                bottom = value;
            }
        }

        /// <summary>
        /// Values pass straight through: (1,2,3,4) gives Thickness(1,2,3,4). Converting a null
        /// model throws, because rhs is read without a check.
        /// </summary>
        public static implicit operator Thickness(ThicknessModel rhs)
        {
            return new Thickness(rhs.Left, rhs.Top, rhs.Right, rhs.Bottom);
        }

        /// <summary>
        /// Each conversion builds a new model, so edits to the result do not reach the source
        /// Thickness.
        /// </summary>
        public static implicit operator ThicknessModel(Thickness rhs)
        {
            return new ThicknessModel { Left = rhs.Left, Top = rhs.Top, Right = rhs.Right, Bottom = rhs.Bottom };
        }
    }
}
