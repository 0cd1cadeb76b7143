// Stand-in for the strings the first commit hides behind co.zv(id): it decodes nothing and returns one fixed placeholder
// for every id (see README, "Hidden strings").
namespace Cocktail.ViewModel.LayoutEditor;

internal static class co
{
  /// <summary>
  /// Returns the same text for every id; the id is ignored.
  /// </summary>
  public static string zv(int id)
  {
    return "(hidden string)";
  }
}
