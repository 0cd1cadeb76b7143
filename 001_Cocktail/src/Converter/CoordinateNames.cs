namespace Cocktail.View.Converters
{
    // The other halves of the partial converters: the ConverterParameter naming the axis to return.
    public partial class PointMatrixTransformConverter
    {
        public const string CoordinateX = "X";
        public const string CoordinateY = "Y";
    }

    public partial class BezierHandleMatrixTransformConverter
    {
        public const string CoordinateX = "X";
        public const string CoordinateY = "Y";
    }
}
