namespace Cocktail.Model;

public static class ConstantsCocktail
{
   /// <summary>
   /// Key of the property-grid editor template for lengths in the project's units.
   /// </summary>
   public const string UNIT_EDITOR = "UnitTemplate";
}
