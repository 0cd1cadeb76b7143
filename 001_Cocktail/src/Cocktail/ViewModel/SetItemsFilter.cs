namespace Cocktail.ViewModel
{
	// Which library items the set editor shows: all, only those in the set, or those not in it
	public enum SetItemsFilter
	{
		All,
		Only,
		Exclude
	}
}
