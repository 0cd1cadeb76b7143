namespace Cocktail.ViewModel.LayoutEditor
{
	/// <summary>
	/// The direction a one-axis warp preset (perspective, shear) works along.
	/// </summary>
	public enum WarpAxis
	{
		Horizontal,
		Vertical
	}
}
