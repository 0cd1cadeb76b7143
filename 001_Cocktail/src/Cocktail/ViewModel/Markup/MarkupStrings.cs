// The table of strings the obfuscator moved out of the markup views.
namespace Cocktail.ViewModel.Markup
{
    /// <summary>
    /// Fragments of parser messages, joined around an element name and the markup being read.
    /// </summary>
    internal static class MarkupStrings
    {
        /// <summary>
        /// Read in order with ParserIn and ParserIgnore, with the element name between the quotes.
        /// </summary>
        public const string ParserUnsupported = "Unsupported element '";
        public const string ParserIn = "' in ";
        public const string ParserIgnore = "; it will be ignored.";
        public const string ParserFail = "Unable to read the markup of ";
        public const string ParserFailUnknown = "Unknown value in the markup of ";
        /// <summary>
        /// The fragments from here on start with a colon, so each follows the name placed after
        /// ParserFail or ParserFailUnknown.
        /// </summary>
        public const string ParserTableParse = ": the table row could not be parsed.";
        public const string ParserListParse = ": its elements could not be read.";
        public const string ParserTableRowAttribute = ": invalid attribute value.";
        public const string ParserNumberConvertError = ": the value is not a number.";
        public const string ParserEnumConvertError = ": the value is not a known style.";
        public const string ParserColorParseError = ": the value could not be parsed.";
        public const string ParserImageLoadError = ": the value could not be read.";
    }
}
