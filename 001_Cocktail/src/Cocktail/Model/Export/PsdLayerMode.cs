namespace Cocktail.Model.Export
{
	// How a card is split into PSD (or PDF) layers: one render, top-level layers, or every layer with groups descended into.
	public enum PsdLayerMode
	{
		SingleRender,
		TopLevel,
		FlatStack
	}
}
