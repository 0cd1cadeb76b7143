namespace Cocktail.ViewModel.LayoutEditor
{
    /// <summary>
    ///     One control point of a warp mesh: its position and the offsets of its four Bezier
    ///     handles (in/out along the row, up/down along the column).
    /// </summary>
    public struct WarpMeshPoint
    {
        public double X, Y;
        public double InX, InY;
        public double OutX, OutY;
        public double UpX, UpY;
        public double DownX, DownY;
    }
}
