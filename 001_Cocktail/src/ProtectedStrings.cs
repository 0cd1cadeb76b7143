// Stand-in for the strings the first commit hides behind ProtectedStrings.Get(id): it decodes nothing and returns one
// fixed placeholder for every id (see README, "Hidden strings").
namespace Cocktail
{
    internal static class ProtectedStrings
    {
        public static string Get(int id)
        {
            return "(hidden string)";
        }
    }
}
