// Stand-in for the strings the first commit hides behind ResourceStrings.Lookup(id): it decodes nothing and returns one
// fixed placeholder for every id (see README, "Hidden strings").
namespace App.Views;

internal static class ResourceStrings
{
	public static string Lookup(int id)
	{
		return "(hidden string)";
	}
}
