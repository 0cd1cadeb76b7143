namespace Cocktail
{
	// Names of core properties that views look up by key.
	public static class CocktailCore
	{
		// The child property of an Encoder that holds the chosen ImageEncoder.
		public const string ENCODER_PROP = "CurrentImageEncoder";
	}
}
